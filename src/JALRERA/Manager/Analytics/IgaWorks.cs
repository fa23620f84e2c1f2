/*
 * Static wrapper over the IGAWorks Android plugin. Initialize starts the plugin and reports the
 * application start, so it must run before the other calls. Session, purchase, promotion ad and
 * Adbrix first-time, retention and cohort calls pass straight through to the plugin.
 */
using IgaworksUnityAOS;
using UnityEngine;
using Utility = JALRERA.Utility;

namespace JALRERA.Manager.Analytics
{
    public static class IgaWorks
    {
        public static void Initialize()
        {
            IgaworksUnityPluginAOS.InitPlugin();
            IgaworksUnityPluginAOS.Common.startApplication();
        }

        public static void Start()
        {
            IgaworksUnityPluginAOS.Common.startSession();
        }

        public static void OnDisable()
        {
        }

        public static void SessionStart(bool isStart)
        {
            // Passing true starts a session, just as Start does, and false ends one.
            if (isStart)
            {
                IgaworksUnityPluginAOS.Common.startSession();
            }
            else
            {
                IgaworksUnityPluginAOS.Common.endSession();
            }
        }

        public static void Purchase(string orderId, string productId, string productName, double price, int quantity, string currencyString, string category)
        {
            IgaworksUnityPluginAOS.Adbrix.purchase(orderId, productId, productName, price, quantity, currencyString, category);
        }

        #region Promotion

        public static void PromotionShowAD(string locationStr = "") {
            IgaworksUnityPluginAOS.Promotion.showAD(locationStr);
        }

        #endregion

        #region Adbrix

        public static void FirstTimeExp(string name, string param = "")
        {
            // A null or empty param uses the single-argument overload, so no empty parameter is
            // sent.
            if (string.IsNullOrEmpty(param))
            {
                IgaworksUnityPluginAOS.Adbrix.firstTimeExperience(name);
            }
            else
            {
                IgaworksUnityPluginAOS.Adbrix.firstTimeExperience(name, param);
            }
        }

        public static void Retention(string name, string param = "")
        {
            if (string.IsNullOrEmpty(param))
            {
                IgaworksUnityPluginAOS.Adbrix.retention(name);
            }
            else
            {
                IgaworksUnityPluginAOS.Adbrix.retention(name, param);
            }
        }
        
        public static void Cohort(int index, string name)
        {            
            // The index is cast straight to CohortVariable, so it must match one of that enum's
            // values.
            IgaworksUnityPluginAOS.Adbrix.setCustomCohort((IgaworksUnityPluginAOS.CohortVariable)index, name);
        }
        #endregion
    }
}
