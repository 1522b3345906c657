/*
 * Connects the Manager's message and takeover requests to a static Android Java class through JNI.
 * RequestMessages and LoadTakeover start a native operation and park the request object in a
 * field. Synchronize then polls the native status codes and settles each parked request once it
 * reaches a final state, clearing the field so another request can start. Off Android no native
 * call is made, and the status getters report STATUS_ERROR.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LitJson;
using Muneris;

namespace MunerisPlugin
{
    public class W3i : MessagePlugin, SynchronizePlugin, TakeoverPlugin
    {
        /// <summary>
        /// Inbox waiting for a points result; while non-null, further message requests are ignored.
        /// </summary>
        private MessageRequest pendingPoints;
        /// <summary>
        /// Caller of the takeover in progress; while non-null, new loads fail until Synchronize
        /// reaches a final status.
        /// </summary>
        private TakeoverDelegate takeoverDelegate;
        private string offerwallName;
        private string advertiserId;
        private string appId;
        /// <summary>
        /// Appended to credit message ids so each message built by this instance gets a distinct
        /// id.
        /// </summary>
        private int messageIdCount = 0;

        /// <summary>
        /// Compared against the integers returned by the native getPointStatus and
        /// getTakeoverStatus calls.
        /// </summary>
        private static int STATUS_LOADING = 1;
        private static int STATUS_DONE = 2;
        private static int STATUS_ERROR = 3;
        private static int STATUS_CLOSED = 4;
        private static string W3iClassPath = "com/tordavex/muneris/unity/W3iInterface";

        private int QueryW3iPoints()
        {
            if(Application.platform == RuntimePlatform.Android)
            {
                IntPtr w3iClass = AndroidJNI.FindClass(W3iClassPath);
                IntPtr methodId = AndroidJNI.GetStaticMethodID(w3iClass, "queryPoints", "()I");
                return AndroidJNI.CallStaticIntMethod(w3iClass, methodId, new jvalue[0]);
            }
            return 0;
        }

        /// <summary>
        /// Off Android this reports STATUS_ERROR, so a pending points request completes without
        /// messages on the next Synchronize.
        /// </summary>
        private int GetW3iPointStatus()
        {
            if(Application.platform == RuntimePlatform.Android)
            {
                IntPtr w3iClass = AndroidJNI.FindClass(W3iClassPath);
                IntPtr methodId = AndroidJNI.GetStaticMethodID(w3iClass, "getPointStatus", "()I");
                return AndroidJNI.CallStaticIntMethod(w3iClass, methodId, new jvalue[0]);
            }
            return STATUS_ERROR;
        }

        private void RequestW3iPoints()
        {
            if(Application.platform == RuntimePlatform.Android)
            {
                IntPtr w3iClass = AndroidJNI.FindClass(W3iClassPath);
                IntPtr methodId = AndroidJNI.GetStaticMethodID(w3iClass, "getPoints", "()V");
                AndroidJNI.CallStaticVoidMethod(w3iClass, methodId, new jvalue[0]);
            }
        }

        private void InitializeW3i(string name, string advertiser, string appId)
        {
            if(Application.platform == RuntimePlatform.Android)
            {
                IntPtr w3iClass = AndroidJNI.FindClass(W3iClassPath);
                IntPtr methodId = AndroidJNI.GetStaticMethodID(w3iClass, "initialize", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V");
                // Each C# string is wrapped in a Java String, and its raw reference goes into the
                // object slot of a jvalue, in the order the signature declares.
                AndroidJavaObject nameString = new AndroidJavaObject("java.lang.String", new object[] { name });
                AndroidJavaObject advertiserString = new AndroidJavaObject("java.lang.String", new object[] { advertiser });
                AndroidJavaObject appIdString = new AndroidJavaObject("java.lang.String", new object[] { appId });
                jvalue[] args = new jvalue[3];
                args[0].l = nameString.GetRawObject();
                args[1].l = advertiserString.GetRawObject();
                args[2].l = appIdString.GetRawObject();
                AndroidJNI.CallStaticVoidMethod(w3iClass, methodId, args);
            }
        }

        private void LoadW3iOffers()
        {
            if(Application.platform == RuntimePlatform.Android)
            {
                IntPtr w3iClass = AndroidJNI.FindClass(W3iClassPath);
                IntPtr methodId = AndroidJNI.GetStaticMethodID(w3iClass, "loadOffers", "()V");
                AndroidJNI.CallStaticVoidMethod(w3iClass, methodId, new jvalue[0]);
            }
        }

        private void LoadW3iFeaturedApp()
        {
            if(Application.platform == RuntimePlatform.Android)
            {
                IntPtr w3iClass = AndroidJNI.FindClass(W3iClassPath);
                IntPtr methodId = AndroidJNI.GetStaticMethodID(w3iClass, "loadFeatured", "()V");
                AndroidJNI.CallStaticVoidMethod(w3iClass, methodId, new jvalue[0]);
            }
        }

        /// <summary>
        /// Off Android this reports STATUS_ERROR, which makes Synchronize fail any waiting
        /// takeover.
        /// </summary>
        private int GetW3iTakeoverStatus()
        {
            if(Application.platform == RuntimePlatform.Android)
            {
                IntPtr w3iClass = AndroidJNI.FindClass(W3iClassPath);
                IntPtr methodId = AndroidJNI.GetStaticMethodID(w3iClass, "getTakeoverStatus", "()I");
                return AndroidJNI.CallStaticIntMethod(w3iClass, methodId, new jvalue[0]);
            }
            return STATUS_ERROR;
        }

        private void DisplayW3i()
        {
            if(Application.platform == RuntimePlatform.Android)
            {
                IntPtr w3iClass = AndroidJNI.FindClass(W3iClassPath);
                IntPtr methodId = AndroidJNI.GetStaticMethodID(w3iClass, "displayTakeover", "()V");
                AndroidJNI.CallStaticVoidMethod(w3iClass, methodId, new jvalue[0]);
            }
        }

        public void Initialize(VariableProvider data)
        {
            // offerwallName is optional and falls back to "Offers"; advertiserId and appId must be
            // present, since ToString on a null result would throw.
            offerwallName = data.Get("offerwallName") == null ? "Offers" : data.Get("offerwallName").ToString();
            advertiserId = data.Get("advertiserId").ToString();
            appId = data.Get("appId").ToString();
            InitializeW3i(offerwallName, advertiserId, appId);
        }

        public void Reconfigure(VariableProvider data)
        {
            Initialize(data);
        }

        public void MarkUnread(ReadOnlyCollection<Message> messages)
        {
            return;
        }

        public void RequestMessages(MessageRequest inbox)
        {
            // A request arriving while another is pending returns without calling Pending or
            // Completed on the new inbox.
            if(pendingPoints != null)
            {
                return;
            }
            Manager.Log("Requesting points from W3i");
            RequestW3iPoints();
            // The inbox is marked pending before being stored; Synchronize later appends any
            // credit message and calls Completed.
            inbox.Pending(this);
            this.pendingPoints = inbox;
        }

        public void LoadTakeover(string zone, TakeoverDelegate callback)
        {
            // Only one takeover runs at a time; a second load fails immediately and leaves the
            // first untouched.
            if(this.takeoverDelegate != null)
            {
                callback.TakeoverLoadFailed();
                return;
            }
            // The zone "featuredApp" loads the featured app; any other zone, null included, loads
            // the offer list.
            if(zone == "featuredApp")
            {
                LoadW3iFeaturedApp();
            }
            else
            {
                LoadW3iOffers();
            }
            takeoverDelegate = callback;
        }

        public void Synchronize(float delta)
        {
            if(pendingPoints != null)
            {
                // Statuses other than DONE and ERROR, such as STATUS_LOADING, leave the request
                // pending for a later call.
                var status = GetW3iPointStatus();
                if(status == STATUS_DONE)
                {
                    int points = QueryW3iPoints();
                    // A zero total completes the inbox without appending a message.
                    if(points == 0)
                    {
                        pendingPoints.Completed(this);
                        pendingPoints = null;
                        return;
                    }
                    // Each fetch yields one message carrying the total in the postback and as the
                    // last constructor argument: for 25 points the first is W3I_POINTS_0 with
                    // credits 25, and the next fetch gives W3I_POINTS_1.
                    JsonData postback = new JsonData();
                    postback["reason"] = "W3i point";
                    postback["credits"] = points;
                    var w3iMessage = new MunerisMessage("W3I_POINTS_" + (messageIdCount++), MessageTypes.MUNERIS_MESSAGE_CREDIT, postback, "W3i", points);
                    this.pendingPoints.Append(w3iMessage);

                    // Clearing the field lets the next RequestMessages start a new fetch.
                    pendingPoints.Completed(this);
                    pendingPoints = null;
                }
                else if(status == STATUS_ERROR)
                {
                    Manager.Log("Error while receiving W3i points");
                    pendingPoints.Completed(this);
                    pendingPoints = null;
                }
            }
            if(takeoverDelegate != null)
            {
                var status = GetW3iTakeoverStatus();
                // CLOSED ends the takeover normally and hands the delegate an options map naming
                // this plugin.
                if(status == STATUS_CLOSED)
                {
                    Dictionary<string, object> options = new Dictionary<string, object>();
                    options["plugin"] = this;
                    takeoverDelegate.TakeoverFinished(options);
                    takeoverDelegate = null;
                }
                else if(status == STATUS_ERROR)
                {
                    takeoverDelegate.TakeoverLoadFailed();
                    takeoverDelegate = null;
                }
                else if(status == STATUS_DONE)
                {
                    // DONE means content is loaded and the delegate decides whether to show it. If
                    // it accepts, the screen is displayed and the delegate kept so a later CLOSED
                    // reports TakeoverFinished; if it declines, the takeover is dropped.
                    Dictionary<string, object> options = new Dictionary<string, object>();
                    options["plugin"] = this;
                    if(takeoverDelegate.TakeoverLoadCompleted(options))
                    {
                        DisplayW3i();
                    }
                    else
                    {
                        takeoverDelegate = null;
                    }
                }
            }
        }
    }
}
