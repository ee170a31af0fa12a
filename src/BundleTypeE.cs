/*
 * Kinds of asset bundles a book has. The lower-cased names are part of the bundle file names.
 */

public enum BundleTypeE
{
    BaseResources = 0,
    Bin = 1,
    Chapter = 2,
    Preview = 3,
    Offers = 4
}
