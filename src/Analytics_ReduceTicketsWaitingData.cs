/*
 * What the player did in the reduce-waiting window, sent when the window closes.
 */

public class Analytics_ReduceTicketsWaitingData
{
    public bool PlayerTriedToBuy;
    public bool PlayerSuccessPurchase;
}
