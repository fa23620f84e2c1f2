/*
 * Stand-in for Unity IAP (UnityEngine.Purchasing): a billing stand-in. The store initializes with
 * the products the builder names (price 0, no receipts) and every purchase answers unpaid: the
 * listener gets OnPurchaseFailed, never ProcessPurchase. Also MiniJson, the receipt JSON decoder,
 * and the receipt validation exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
	/// <summary>
	/// ConfigurationBuilder gathers product definitions and keeps the first one given for each id.
	/// UnityPurchasing.Initialize builds the Product objects at once, but it reports to the
	/// listener only on a later frame, through Engine.Post, and hands over a StoreController that
	/// finds products by exact id. Buying an id the store does not hold answers ProductUnavailable
	/// with a new consumable Product. MiniJson reads with Newtonsoft.Json and leaves date-like
	/// strings as text. It gives null for empty input, for malformed JSON, or when another token
	/// follows the first value.
	/// </summary>
	public enum ProductType { Consumable, NonConsumable, Subscription }

	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
		UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
	}

	public enum PurchaseProcessingResult { Complete, Pending }

	public class ProductDefinition
	{
		public string id { get; private set; }
		public ProductType type { get; private set; }

		public ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}
	}

	public class ProductMetadata
	{
		public decimal localizedPrice { get; private set; }
		public string localizedTitle { get; private set; }
		public string isoCurrencyCode { get; private set; }

		public ProductMetadata(decimal localizedPrice, string localizedTitle, string isoCurrencyCode)
		{
			this.localizedPrice = localizedPrice;
			this.localizedTitle = localizedTitle;
			this.isoCurrencyCode = isoCurrencyCode;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public string transactionID { get; private set; }
		public string receipt { get; private set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }

		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			// Nothing is ever paid here: no price, no transaction, no receipt. The game sells in yen.
			metadata = new ProductMetadata(0m, definition.id, "JPY");
		}
	}

	public class ProductCollection
	{
		readonly List<Product> _products;

		internal ProductCollection(List<Product> products) { _products = products; }

		public Product WithID(string id) { return _products.FirstOrDefault(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void InitiatePurchase(string productId);
	}

	public interface IExtensionProvider { }

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public class StandardPurchasingModule
	{
		static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

		StandardPurchasingModule() { }

		public static StandardPurchasingModule Instance() { return _instance; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

		ConfigurationBuilder() { }

		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			if (Products.All(p => p.id != id)) Products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>Initializes the store on a later frame: OnInitialized with the builder's products, or OnInitializeFailed when it names none.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var products = builder.Products.Select(d => new Product(d)).ToList();
			Debug.Log("[Purchasing] Initialize " + products.Count + " products");
			Engine.Post(() =>
			{
				if (products.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				else listener.OnInitialized(new StoreController(listener, products), new ExtensionProvider());
			});
		}

		sealed class ExtensionProvider : IExtensionProvider { }

		sealed class StoreController : IStoreController
		{
			readonly IStoreListener _listener;

			public ProductCollection products { get; private set; }

			public StoreController(IStoreListener listener, List<Product> list)
			{
				_listener = listener;
				products = new ProductCollection(list);
			}

			public void InitiatePurchase(string productId)
			{
				var product = products.WithID(productId);
				if (product != null)
				{
					InitiatePurchase(product);
					return;
				}
				Debug.Log("[Purchasing] InitiatePurchase " + productId + ": unknown product");
				product = new Product(new ProductDefinition(productId, ProductType.Consumable));
				Engine.Post(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
			}

			/// <summary>The billing stand-in: the purchase answers unpaid on a later frame.</summary>
			public void InitiatePurchase(Product product)
			{
				Debug.Log("[Purchasing] InitiatePurchase " + product.definition.id + ": unpaid");
				Engine.Post(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
			}
		}
	}

	/// <summary>Decodes JSON into Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long, double, bool or null.</summary>
	public static class MiniJson
	{
		public static object JsonDecode(string json)
		{
			if (string.IsNullOrEmpty(json)) return null;
			try
			{
				using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
				{
					var token = JToken.ReadFrom(reader);
					if (reader.Read()) return null;
					return JsonUtility.Plain(token);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	public class InvalidReceiptDataException : Exception { }
}
