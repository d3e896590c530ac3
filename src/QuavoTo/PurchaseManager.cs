using System;
using System.Collections.Generic;
using MsgPack;
using UnityEngine;
using UnityEngine.Purchasing;

namespace QuavoTo
{
	/// <summary>
	/// The app store's side of the shop: it asks the store for the shop products by sku, buys one, and hands a paid
	/// purchase's receipt to the server (the reply for this platform), fetching the user's status in the same call.
	/// </summary>
	public class PurchaseManager : SingletonMonoBehaviour<PurchaseManager>, IStoreListener
	{
		private IStoreController m_controller;
		private Action m_onPurchased;
		private Action m_onFailed;

		public bool IsInitialized()
		{
			return m_controller != null;
		}

		/// <summary>Asks the store for these products; GetProduct finds them once it has listed them.</summary>
		public void Initialize(IEnumerable<string> skus)
		{
			ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			foreach (string sku in skus)
			{
				builder.AddProduct(sku, ProductType.Consumable);
			}
			UnityPurchasing.Initialize(this, builder);
		}

		/// <summary>The store's product of that sku, or null when the store does not list it.</summary>
		public Product GetProduct(string sku)
		{
			return m_controller != null ? m_controller.products.WithID(sku) : null;
		}

		/// <summary>Buys the product: onPurchased runs once the server took the receipt, onFailed when it is not bought.</summary>
		public void Purchase(string sku, Action onPurchased, Action onFailed)
		{
			Product product = GetProduct(sku);
			if (product == null || m_onPurchased != null)
			{
				onFailed();
				return;
			}
			m_onPurchased = onPurchased;
			m_onFailed = onFailed;
			m_controller.InitiatePurchase(product);
		}

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			m_controller = controller;
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			Debug.LogWarning("Store not initialized: " + error);
		}

		/// <summary>The receipt goes to the server; the store's purchase stays pending until the server took it.</summary>
		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
		{
			Product product = e.purchasedProduct;
			string code;
			Action<MessagePackObject> unpack;
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					code = "060006";
					unpack = obj => Debug.Log("Dramas opened: " + string.Join(",", AndroidPurchaseResponse.Unpack(obj)));
					break;
				case RuntimePlatform.IPhonePlayer:
					code = "060005";
					unpack = obj => Debug.Log("Dramas opened: " + string.Join(",", IosPurchaseResponse.Unpack(obj)));
					break;
				default:
					code = "060003";
					unpack = obj => DummyPurchaseResponse.Unpack(obj);
					break;
			}
			ApiRequest request = new ApiRequest()
				.Add(code, new MessagePackObjectDictionary { { "sku", product.definition.id }, { "receipt", product.receipt } })
				.Add("050001");
			ApiManager.Instance.Request(request, obj =>
			{
				unpack(obj);
				UserStatusResponse.Unpack(obj);
			}, () =>
			{
				m_controller.ConfirmPendingPurchase(product);
				Finish(true);
			}, () => Finish(false));
			return PurchaseProcessingResult.Pending;
		}

		public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
		{
			Debug.LogWarning("Purchase of " + product.definition.id + " failed: " + reason);
			Finish(false);
		}

		private void Finish(bool purchased)
		{
			Action callback = purchased ? m_onPurchased : m_onFailed;
			m_onPurchased = null;
			m_onFailed = null;
			if (callback != null)
			{
				callback();
			}
		}
	}
}
