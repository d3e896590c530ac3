// Stand-in for Unity IAP (UnityEngine.Purchasing), the app-store billing: it lists the products it is given and answers
// every purchase unpaid (PaymentDeclined). Only a test may set EngineHost.PurchasesPaid; then a purchase hands the
// listener a receipt and stays pending until confirmed. No store is reached and nothing is charged.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable }
	public enum InitializationFailureReason { NoProductsAvailable }
	public enum PurchaseFailureReason { PaymentDeclined, ExistingPurchasePending }
	public enum PurchaseProcessingResult { Complete, Pending }

	public class ProductDefinition
	{
		public string id { get; internal set; }
		public ProductType type { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		/// <summary>The last purchase's receipt, null before one.</summary>
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		internal readonly List<Product> m_products = new List<Product>();
		public Product WithID(string id) => m_products.FirstOrDefault(p => p.definition.id == id);
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; internal set; }
	}

	public interface IExtensionProvider { }
	public interface IPurchasingModule { }

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			m_products.Add(new ProductDefinition { id = id, type = type });
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>Lists the builder's products at once (the stand-in's store has every product it is asked for).</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.m_products.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			// The listener is told at once, inside this call; in Unity IAP, initialization
			// finishes later and asynchronously.
			var controller = new StoreController(listener);
			controller.products.m_products.AddRange(builder.m_products.Select(d => new Product { definition = d }));
			listener.OnInitialized(controller, new ExtensionProvider());
		}

		class ExtensionProvider : IExtensionProvider { }

		class StoreController : IStoreController
		{
			readonly IStoreListener m_listener;
			readonly HashSet<Product> m_pending = new HashSet<Product>();
			public ProductCollection products { get; } = new ProductCollection();

			public StoreController(IStoreListener listener) { m_listener = listener; }

			public void InitiatePurchase(Product product)
			{
				Debug.Log("billing: purchase of " + product.definition.id + (EngineHost.PurchasesPaid ? " paid" : " unpaid"));
				if (m_pending.Contains(product))
					m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
				else if (!EngineHost.PurchasesPaid)
					m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				else
				{
					// This stub makes up the receipt text here; Unity IAP takes the receipt from
					// the store.
					product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + Guid.NewGuid().ToString("N") + "\",\"Payload\":\"" + product.definition.id + "\"}";
					m_pending.Add(product);
					if (m_listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product }) == PurchaseProcessingResult.Complete)
						m_pending.Remove(product);
				}
			}

			public void ConfirmPendingPurchase(Product product) => m_pending.Remove(product);
		}
	}
}
