/*
 * Serializable containers that JsonUtility fills from an IAP receipt and its nested Google Play
 * payload.
 */
using System;
using UnityEngine;

[Serializable]
public class UnityIAPReceipt{
	public string Payload;
}

[Serializable]
public class GPlayPayload
{
	public string json;
	public string signature;
}

[Serializable]
public class GPlayPayloadJSON
{
	public string purchaseToken;
}
