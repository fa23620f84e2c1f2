/*
 * The in-app store over Unity IAP: InitializeAsObservable registers the products and tells whether
 * the store could be reached; BuyProductIDAsObservable buys one product and emits it once
 * the store reports it paid. A purchase the store refuses shows the failure dialog and completes
 * without a value, so nothing is added.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using JALRERA.UI;

namespace JALRERA.Manager
{
    /// <summary>
    /// Wraps the Unity IAP callbacks in observables that share one static listener.
    /// InitializeAsObservable builds the listener, registers the product IDs and starts the store,
    /// and the listener keeps the controller the store hands back. BuyProductIDAsObservable uses
    /// that controller, so a purchase needs an initialization that has already reported Successful.
    /// Each purchase puts a fresh subject on the listener, and the store's purchase callbacks take
    /// that subject to report the result.
    /// </summary>
    public static class IAPManager
    {
        public enum InitializeState
        {
            Successful,
            Failure,
        }

        /// <summary>
        /// The store calls these methods, and Initialized and Purchasing carry their results back
        /// to the observers of the two public methods.
        /// </summary>
        sealed class StoreListener : IStoreListener
        {
            public IStoreController Controller;
            public IObserver<InitializeState> Initialized;
            public Subject<Product> Purchasing;

            public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
            {
                Controller = controller;
                Initialized.OnNext(InitializeState.Successful);
                Initialized.OnCompleted();
            }

            public void OnInitializeFailed(InitializationFailureReason error)
            {
                Debug.Log("IAP OnInitializeFailed: " + error);
                Initialized.OnNext(InitializeState.Failure);
                Initialized.OnCompleted();
            }

            public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
            {
                AnalyticsManager.Purchase(e.purchasedProduct, "キュレジット");
                Finish(subject =>
                {
                    subject.OnNext(e.purchasedProduct);
                    subject.OnCompleted();
                });
                // Complete tells the store that the transaction needs no further confirmation.
                return PurchaseProcessingResult.Complete;
            }

            public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
            {
                AnalyticsManager.Purchase(product, "キュレジット", 1, reason.ToString());
                Finish(subject =>
                {
                    Dialog.Open(DialogStyle.OK, "購入できませんでした");
                    subject.OnCompleted();
                });
            }

            /// <summary>
            /// Detaches the pending subject before reporting, so each purchase is reported at most
            /// once; a callback that comes with no purchase waiting only reaches the analytics
            /// call.
            /// </summary>
            void Finish(Action<Subject<Product>> report)
            {
                var subject = Purchasing;
                Purchasing = null;
                if (subject != null) report(subject);
            }
        }

        static StoreListener _listener;

        /// <summary>
        /// Registers the products with the store; emits whether it could be reached.
        /// </summary>
        public static IObservable<InitializeState> InitializeAsObservable(string[] consumableIds, string[] nonConsumableIds, string[] subscriptionIds)
        {
            return Observable.Create<InitializeState>(observer =>
            {
                _listener = new StoreListener { Initialized = observer };
                var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
                // A null ID array counts as empty, so a product type can be left out.
                Action<string[], ProductType> add = (ids, type) => { foreach (var id in ids ?? new string[0]) builder.AddProduct(id, type); };
                add(consumableIds, ProductType.Consumable);
                add(nonConsumableIds, ProductType.NonConsumable);
                add(subscriptionIds, ProductType.Subscription);
                UnityPurchasing.Initialize(_listener, builder);
                // Disposing cancels nothing; the listener's callbacks emit one state and then
                // complete.
                return Disposable.Empty;
            });
        }

        public static IObservable<Product> BuyProductIDAsObservable(string productId)
        {
            return Observable.Create<Product>(observer =>
            {
                // Replacing the subject means only the latest purchase's observer gets a result,
                // and disposing the returned subscription only unsubscribes that observer.
                _listener.Purchasing = new Subject<Product>();
                var subscription = _listener.Purchasing.Subscribe(observer);
                _listener.Controller.InitiatePurchase(productId);
                return subscription;
            });
        }
    }
}
