/*
 * Versions of a book's bundles. An empty OffersVersion means the book has no offers bundle.
 */
using System;

[Serializable]
public class BookVersionInfo
{
    public string BaseResourcesVersion;
    public string PreviewVersion;
    public string OffersVersion;
    public string BinVersion;
}
