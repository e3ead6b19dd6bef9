// Stand-in for Unity IAP's receipt validation (namespace UnityEngine.Purchasing.Security): the
// CrossPlatformValidator, its exception and receipt type, and the generated GooglePlayTangle and
// AppleTangle classes that hand it the store keys.
// This is a purchase check and it stays in force: no store key is made for it, the tangle data is
// blank, so Validate refuses every receipt by throwing IAPSecurityException.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        DateTime purchaseDate { get; }
        string transactionID { get; }
    }

    public class CrossPlatformValidator
    {
        readonly byte[] googlePublicKey;
        readonly byte[] appleRootCert;
        readonly string appBundleId;

        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            this.googlePublicKey = googlePublicKey ?? new byte[0];
            this.appleRootCert = appleRootCert ?? new byte[0];
            this.appBundleId = appBundleId;
        }

        /// Reads the receipt and finds the key of its store. A receipt is accepted only with a
        /// store key to check its signature against, and there is none, so every receipt is
        /// refused; the exception says why.
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            JObject receipt;
            try
            {
                receipt = JObject.Parse(unityIAPReceipt ?? string.Empty);
            }
            catch (JsonReaderException)
            {
                throw new IAPSecurityException("The receipt is not readable.");
            }

            string store = Text(receipt, "Store");
            if (string.IsNullOrEmpty(Text(receipt, "Payload")))
                throw new IAPSecurityException("The receipt has no payload.");

            byte[] key;
            switch (store)
            {
                case "GooglePlay":
                    key = googlePublicKey;
                    break;
                case "AppleAppStore":
                    key = appleRootCert;
                    break;
                default:
                    throw new IAPSecurityException("Receipts of store '" + store + "' cannot be validated.");
            }

            if (key.Length == 0)
                throw new IAPSecurityException("No " + store + " key is present to check the receipt of " + appBundleId + ".");

            throw new IAPSecurityException("The receipt's signature cannot be verified here.");
        }

        static string Text(JObject receipt, string name)
        {
            var token = receipt[name];
            return token != null && token.Type == JTokenType.String ? (string)token : null;
        }
    }

    /// The Google Play key data generated for the app; the store's key is hidden data and is left
    /// blank.
    public class GooglePlayTangle
    {
        public static byte[] Data() => new byte[0];
    }

    /// The Apple root certificate data generated for the app; left blank like the Google key.
    public class AppleTangle
    {
        public static byte[] Data() => new byte[0];
    }
}
