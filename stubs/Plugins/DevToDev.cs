/*
 * Stand-in for the DevToDev analytics SDK (DevToDev, DTDEditor.DevToDevSDK): every event is printed with its
 * parameters; the device id is a stable id kept in the data folder; receipts are never found valid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DevToDev
{
    public enum ReceiptVerificationStatus { Valid, Invalid, ServerError, InternalError }

    public class CustomEventParams
    {
        internal readonly Dictionary<string, object> Params = new Dictionary<string, object>();

        public void AddParam(string key, int value)
        {
            Params[key] = value;
        }

        public void AddParam(string key, long value)
        {
            Params[key] = value;
        }

        public void AddParam(string key, double value)
        {
            Params[key] = value;
        }

        public void AddParam(string key, string value)
        {
            Params[key] = value;
        }
    }

    public class ActiveUserData
    {
        bool cheater;

        public bool Cheater
        {
            get { return cheater; }
            set
            {
                cheater = value;
                Analytics.Print("user cheater=" + value);
            }
        }

        public void SetUserData(Dictionary<string, object> _data)
        {
            Analytics.Print("user data " + Analytics.Format(_data));
        }
    }

    public static class Analytics
    {
        static string deviceId;
        static readonly ActiveUserData activeUser = new ActiveUserData();

        public static string DeviceId
        {
            get
            {
                if (deviceId == null)
                {
                    string path = Path.Combine(Application.persistentDataPath, "devtodev_device_id.txt");
                    if (File.Exists(path))
                    {
                        deviceId = File.ReadAllText(path).Trim();
                    }
                    else
                    {
                        deviceId = Guid.NewGuid().ToString("N");
                        Directory.CreateDirectory(Application.persistentDataPath);
                        File.WriteAllText(path, deviceId);
                    }
                }
                return deviceId;
            }
        }

        public static ActiveUserData ActiveUser
        {
            get { return activeUser; }
        }

        public static void CustomEvent(string _event_name)
        {
            Print("event " + _event_name);
        }

        public static void CustomEvent(string _event_name, CustomEventParams _params)
        {
            Print("event " + _event_name + " " + Format(_params.Params));
        }

        public static void RealPayment(string _transaction_id, float _in_app_price, string _in_app_name, string _in_app_currency_iso_code)
        {
            Print("payment " + _in_app_name + " " + _in_app_price.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + _in_app_currency_iso_code + " transaction " + _transaction_id);
        }

        public static void Tutorial(int _step)
        {
            Print("tutorial step " + _step);
        }

        /// <summary>
        /// Every analytics call here ends as a log line only, whereas the SDK sends events,
        /// payments and user data to its server.
        /// </summary>
        internal static void Print(string _text)
        {
            Debug.Log("[DevToDev] " + _text);
        }

        internal static string Format(Dictionary<string, object> _params)
        {
            return "{" + string.Join(", ", _params.Select(_p => _p.Key + "=" + Convert.ToString(_p.Value, System.Globalization.CultureInfo.InvariantCulture))) + "}";
        }
    }

    public static class AntiCheat
    {
        /// <summary>
        /// Answers Invalid for any receipt, at once and inside the call, whereas the SDK checks the
        /// receipt and signature before it answers.
        /// </summary>
        public static void VerifyReceipt(string receipt, string signature, string publicKey, Action<ReceiptVerificationStatus> callback)
        {
            Analytics.Print("verify receipt: invalid");
            callback(ReceiptVerificationStatus.Invalid);
        }
    }
}

namespace DTDEditor
{
    public class DevToDevSDK : MonoBehaviour
    {
        public void Init()
        {
            Debug.Log("[DevToDev] SDK started, device " + DevToDev.Analytics.DeviceId);
        }

        public void InitPush()
        {
            Debug.Log("[DevToDev] push notifications started");
        }
    }
}
