/*
 * A takeover plugin that forwards to a native Android interface through NativeInterface;
 * configuration values are ignored, and loading completes within LoadTakeover.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Muneris;

namespace MunerisPlugin
{
    public class Wasabi : Plugin, TakeoverPlugin
    {
        private static string ClassPath = "com/tordavex/muneris/unity/WasabiInterface";

        public void Initialize(VariableProvider data)
        {
            NativeInterface.JNICallVoid(ClassPath, "initialize");
        }

        public void Reconfigure(VariableProvider config)
        {
            Initialize(config);
        }

        public void LoadTakeover(string zone, TakeoverDelegate callback)
        {
            Dictionary<string, object> options = new Dictionary<string, object>();
            options["plugin"] = this;
            // An unready native side fails the load at once. Otherwise, if the delegate accepts,
            // the screen is shown and TakeoverFinished is reported in the same call.
            bool ready = NativeInterface.JNICallBool(ClassPath, "isReady");
            if(!ready)
            {
                callback.TakeoverLoadFailed();
                return;
            }
            if(callback.TakeoverLoadCompleted(options))
            {
                NativeInterface.JNICallVoid(ClassPath, "show");
                callback.TakeoverFinished(options);
            }
        }
    }
}
