/*
 * Sections of the store's products. Diamonds must stay 0: the shop item names are picked by it.
 */

public enum EShopSection
{
    Diamonds = 0,
    Keys = 1,
    VIP = 2,
    Offers = 3
}
