/*
 * The receipt validator's answer; result 1 means the receipt is valid.
 */
using System;

[Serializable]
public class ServerIAPValidationResult
{
    public int result;
    public string bid;
    public string product_id;
    public string error;
}
