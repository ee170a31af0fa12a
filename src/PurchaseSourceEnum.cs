/*
 * Where a purchase was started; ShopInfo.MakeReward treats the default (the shop) as a plain
 * currency or subscription purchase.
 */

public enum PurchaseSourceEnum
{
    Shop = 0,
    PremiumChoiceOrEndChapterWindow = 1,
    BookOfferWindow = 2,
    ReduceTicketsWaitingWindow = 3
}
