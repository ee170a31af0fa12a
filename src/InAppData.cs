/*
 * A store product: its section and number in the game, the amount it gives (NewCount, which
 * includes the bonus over Count), and its market id.
 */
using UnityEngine.Purchasing;

public class InAppData
{
    public EShopSection GameType;
    public int GameID;
    public int Count;
    public int NewCount;
    public int ProfitPercent;
    public string MarketID;
    public ProductType ConsumableType;

    public InAppData(EShopSection _type, int _id, int _count, int _new_count, int _profit_percent, string _market_id)
    {
        GameType = _type;
        GameID = _id;
        Count = _count;
        NewCount = _new_count;
        ProfitPercent = _profit_percent;
        MarketID = _market_id;
        ConsumableType = (_type == EShopSection.VIP) ? ProductType.Subscription : ProductType.Consumable;
    }
}
