// Stand-in for the ShareSDK Unity plug-in (namespace cn.sharesdk.unity3d) that the game uses for
// WeChat sign-in and WeChat Moments sharing: the ShareSDK component, its result handlers, the
// share content, the platform/state/content enums and the plug-in's MiniJSON encoder.
// There is no WeChat here: authorizing succeeds as the WeChat account the device holds
// (ShareSDK.NewStart, from the start's --wechat option) and a share goes through; with no account
// both answer Cancel.
// Answers come on the next frame, as the plug-in answers after the WeChat app returns.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace cn.sharesdk.unity3d
{
    public enum PlatformType { WeChat, WeChatMoments }

    public enum ResponseState { Success, Fail, Cancel }

    /// Auto is what a content has before SetShareType.
    public enum ContentType { Auto, Webpage }

    public class ShareContent
    {
        internal string title, comment, imagePath, url;
        internal ContentType shareType = ContentType.Auto;

        public void SetTitle(string title) { this.title = title; }
        public void SetComment(string comment) { this.comment = comment; }
        public void SetImagePath(string imagePath) { this.imagePath = imagePath; }
        public void SetUrl(string url) { this.url = url; }
        public void SetShareType(ContentType type) { shareType = type; }

        /// Why this content cannot be shared, or null when it can.
        internal string Problem()
        {
            if (shareType == ContentType.Webpage)
            {
                if (string.IsNullOrEmpty(title)) return "a web page share needs a title";
                if (string.IsNullOrEmpty(url)) return "a web page share needs a url";
            }
            else if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(imagePath))
            {
                return "nothing to share";
            }
            if (!string.IsNullOrEmpty(imagePath) && !File.Exists(imagePath)) return "image not found: " + imagePath;
            return null;
        }
    }

    /// The component the game looks up on its GameData object.
    public class ShareSDK : MonoBehaviour
    {
        public delegate void EventHandler(int reqID, ResponseState state, PlatformType type, Hashtable data);

        public EventHandler authHandler;
        public EventHandler shareHandler;
        public EventHandler showUserHandler;

        class Account
        {
            internal Hashtable authInfo;
            internal Hashtable userInfo;
        }

        // Credentials are kept by the plug-in on the device, not by one component.
        static readonly Dictionary<PlatformType, Account> accounts = new Dictionary<PlatformType, Account>();
        static string deviceAccount;
        static int lastReqID;

        /// A new start of the app on a device that holds the WeChat account of this name (null:
        /// none); no platform is authorized yet.
        public static void NewStart(string deviceAccountName)
        {
            deviceAccount = deviceAccountName;
            accounts.Clear();
        }

        public int Authorize(PlatformType platform)
        {
            int reqID = ++lastReqID;
            var account = Authorization(platform);
            if (account != null)
                Answer(() => authHandler, reqID, ResponseState.Success, platform, (Hashtable)account.authInfo.Clone());
            else
                Answer(() => authHandler, reqID, ResponseState.Cancel, platform, new Hashtable());
            return reqID;
        }

        public void CancelAuthorize(PlatformType platform)
        {
            accounts.Remove(platform);
        }

        /// The credentials of an authorized platform (userID, token, expiresIn); empty otherwise.
        public Hashtable GetAuthInfo(PlatformType platform)
        {
            return accounts.TryGetValue(platform, out var account) ? (Hashtable)account.authInfo.Clone() : new Hashtable();
        }

        public int GetUserInfo(PlatformType platform)
        {
            int reqID = ++lastReqID;
            var account = Authorization(platform);
            if (account != null)
                Answer(() => showUserHandler, reqID, ResponseState.Success, platform, (Hashtable)account.userInfo.Clone());
            else
                Answer(() => showUserHandler, reqID, ResponseState.Cancel, platform, new Hashtable());
            return reqID;
        }

        public int ShareContent(PlatformType platform, ShareContent content)
        {
            int reqID = ++lastReqID;
            string problem = content == null ? "no content" : content.Problem();
            if (problem != null)
                Answer(() => shareHandler, reqID, ResponseState.Fail, platform, new Hashtable { { "error_code", -1 }, { "error_msg", problem } });
            else
                Answer(() => shareHandler, reqID, deviceAccount != null ? ResponseState.Success : ResponseState.Cancel, platform, new Hashtable());
            return reqID;
        }

        /// The platform's account: the one already authorized, or a new one made from the device's
        /// account; null when the device holds none.
        static Account Authorization(PlatformType platform)
        {
            if (accounts.TryGetValue(platform, out var account)) return account;
            if (deviceAccount == null) return null;
            account = new Account
            {
                authInfo = new Hashtable
                {
                    { "userID", "wx-" + deviceAccount },
                    { "token", System.Guid.NewGuid().ToString("N") },
                    { "expiresIn", 7200 },
                },
                userInfo = new Hashtable
                {
                    { "openid", "wx-" + deviceAccount },
                    { "nickname", deviceAccount },
                    { "headimgurl", string.Empty },
                },
            };
            accounts[platform] = account;
            return account;
        }

        /// Calls the handler that is set when the answer arrives, on the next frame.
        void Answer(System.Func<EventHandler> handler, int reqID, ResponseState state, PlatformType platform, Hashtable data)
        {
            StartCoroutine(AnswerNextFrame(handler, reqID, state, platform, data));
        }

        IEnumerator AnswerNextFrame(System.Func<EventHandler> handler, int reqID, ResponseState state, PlatformType platform, Hashtable data)
        {
            yield return null;
            var h = handler();
            if (h != null) h(reqID, state, platform, data);
        }
    }

    /// The plug-in's JSON helper, as far as the game uses it.
    public class MiniJSON
    {
        public static string jsonEncode(object json)
        {
            return JsonConvert.SerializeObject(json, Formatting.None);
        }
    }
}
