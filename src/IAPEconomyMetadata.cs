/*
 * Holds the store's in-app purchase definitions from a versioned economy file and answers
 * catalogue, sale and banner-indicator queries against them. Load fills static state: it builds
 * payouts for regular, timed and event IAPs and indexes them by product id, indexes event IAPs
 * again by event key, and sorts indicators by start time. The query methods read that state
 * directly, so they expect Load to have run, and IsInitialised reports whether it has. Sale
 * queries ask SalesProgressSystem which product should be active, and they check event IAPs before
 * timed ones.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using Rcs;
using Rcs.Payment;

public static class IAPEconomyMetadata
{
	public enum SaleType
	{
		NONE,
		TIMED,
		EVENT
	}

	public class IAP
	{
		public string productId = string.Empty;
		public string spriteKey = string.Empty;
		public string[] currencies = null;
		public int[] currencyAmounts = null;
		public bool active = true;

		/// <summary>
		/// ConfigureIAPs fills this list from currencies and currencyAmounts, pairing them by
		/// index.
		/// </summary>
		public List<Payout> m_payouts = new List<Payout>();
		
		public int promoPriority = int.MaxValue;
		public int uiOrder = int.MaxValue;
		public string bannerText = string.Empty;
	}

	/// <summary>
	/// SaleIAP, TimedIAP and EventIAP extend IAP, so all three kinds share the product-id lookup
	/// built in Load.
	/// </summary>
	public class SaleIAP : IAP
	{
		public int purchaseLimit = 0;
		public string discountText = string.Empty;
		public string referenceText = string.Empty;
	}

	public class TimedIAP : SaleIAP
	{
		public double availabilityTime = 0;
		public double expiryTime = 0;
	}

	public class EventIAP : SaleIAP
	{
		public string eventKey = string.Empty;
		public double duration = 0;
	}
	
	public class IndicatorData
	{
		public string masterTextKey;

		public long startEpoch = 0;

		public long endEpoch = 0;
	}
	
	private const string k_version = "2.7";
	private const string k_JSONMetadataFilename = "Economy/IAP";

	private class Metadata
	{
		public IAP[] iaps = null;
		public TimedIAP[] timedIap = null;
		/// <summary>
		/// Event IAPs are read from the logicIap field of the file.
		/// </summary>
		public EventIAP[] logicIap = null;
		public IndicatorData[] indicatorData;
	}

	private static Metadata m_metadata;

	private static Dictionary<string, IAP> m_IAPLookup = new Dictionary<string, IAP>();
	private static Dictionary<string, EventIAP> m_eventLookup = new Dictionary<string, EventIAP>();
	private static bool m_initialised = false;

	private static List<IndicatorData> m_sortedIndicators = new List<IndicatorData>();

	public static void Load()
	{
		Maybe<Metadata> metadata = EconomyDataUtils.LoadFile<Metadata>(k_JSONMetadataFilename, k_version);
		m_metadata = metadata.GetValue();

		m_IAPLookup.Clear();
		ConfigureIAPs(m_metadata.iaps);
		ConfigureIAPs(m_metadata.timedIap);
		ConfigureIAPs(m_metadata.logicIap);
		
		m_eventLookup.Clear();
		// Keyed by eventKey for TryGetIAPForEventKey. Two events with the same key make Add throw.
		for (int index = 0; index < m_metadata.logicIap.Length; ++index)
		{
			m_eventLookup.Add(m_metadata.logicIap[index].eventKey, m_metadata.logicIap[index]);
		}

		m_sortedIndicators = new List<IndicatorData>(m_metadata.indicatorData);
		// Sorting by ascending start time means GetActiveIndicatorTextKey picks the
		// earliest-starting indicator when time windows overlap.
		m_sortedIndicators.Sort((x,y) => x.startEpoch.CompareTo(y.startEpoch));
		
		m_initialised = true;
	}

	private static void ConfigureIAPs(IAP[] in_IAPs)
	{
		foreach (IAP IAP in in_IAPs)
		{
			// currencyAmounts[i] pairs with currencies[i], so the amounts array must be at least
			// as long as currencies.
			for (int i = 0; i < IAP.currencies.Length; ++i)
			{
				IAP.m_payouts.Add(new Payout(InventoryItemTypeUtils.Convert(IAP.currencies[i]), IAP.currencyAmounts[i]));
			}

			// Product ids must be unique across all three arrays, because they share one
			// dictionary and Add throws on a repeat.
			m_IAPLookup.Add(IAP.productId, IAP);
		}
	}

	public static List<Purchasable> FilterMainCatalogue(CatalogProducts in_hatchCatalogue)
	{
		Dictionary<string, Product> hatchCatalogue = new Dictionary<string, Product>();
		List<Purchasable> purchasabes = new List<Purchasable>();
		// Indexes the store catalogue by id, so each metadata entry is matched with a single
		// dictionary lookup.
		for (int hatchIndex = 0; hatchIndex < in_hatchCatalogue.Count; ++hatchIndex)
		{
			hatchCatalogue.Add(in_hatchCatalogue[hatchIndex].GetId(), in_hatchCatalogue[hatchIndex]);
		}
		// Only the regular iaps array is offered here. The result keeps metadata order, quietly
		// drops inactive entries and logs entries the catalogue lacks.
		for (int i = 0; i < m_metadata.iaps.Length; ++i)
		{
			IAP IAP = m_metadata.iaps[i];
			Product product;
			bool available = hatchCatalogue.TryGetValue(IAP.productId, out product);

			if (available)
			{
				if (IAP.active)
				{
					purchasabes.Add(new Purchasable(product, IAP));
				}
			}		
			else
			{
				LogUtils.WarningLog(string.Format("{0}::FilterMainCatalogue - An item in the main IAP metadata does not appear in the hatch catalogue. ID: {1}", typeof(IAPEconomyMetadata).ToString(), IAP.productId));
			}
		}

		return purchasabes;
	}

	public static SaleType GetAvailableSaleType()
	{
		// Event IAPs are checked first, so an active event sale wins over any active timed sale.
		for (int i = 0; i < m_metadata.logicIap.Length; ++i)
		{
			EventIAP IAP = m_metadata.logicIap[i];
			if (AppSingleton<SalesProgressSystem>.GetInstance().ShouldSaleBeActive(IAP.productId))
			{
				return SaleType.EVENT;
			}
		}
		for (int i = 0; i < m_metadata.timedIap.Length; ++i)
		{
			TimedIAP IAP = m_metadata.timedIap[i];
			if (AppSingleton<SalesProgressSystem>.GetInstance().ShouldSaleBeActive(IAP.productId))
			{
				return SaleType.TIMED;
			}
		}

		return SaleType.NONE;
	}
	
	public static Maybe<string> GetAvailableSaleID()
	{
		// Uses the same order as GetAvailableSaleType, so the id returned matches the type that
		// method reports.
		for (int index = 0; index < m_metadata.logicIap.Length; ++index)
		{
			EventIAP IAP = m_metadata.logicIap[index];
			if (AppSingleton<SalesProgressSystem>.GetInstance().ShouldSaleBeActive(IAP.productId))
			{
				return Maybe<string>.Some(IAP.productId);
			}
		}

		for (int index = 0; index < m_metadata.timedIap.Length; ++index)
		{
			TimedIAP IAP = m_metadata.timedIap[index];
			if (AppSingleton<SalesProgressSystem>.GetInstance().ShouldSaleBeActive(IAP.productId))
			{
				return Maybe<string>.Some(IAP.productId);
			}
		}

		return Maybe<string>.None();
	}

	public static TimedIAP[] GetTimedIAPs()
	{
		return m_metadata.timedIap;
	}

	public static EventIAP[] GetEventIAPs()
	{
		return m_metadata.logicIap;
	}

	public static bool IsInitialised()
	{
		return m_initialised;
	}

	public static Maybe<EventIAP> TryGetIAPForEventKey( string in_eventKey )
	{
		EventIAP IAP;
		bool found = m_eventLookup.TryGetValue(in_eventKey, out IAP);
		if ( found )
		{
			return Maybe<EventIAP>.Some(IAP);
		}

		return Maybe<EventIAP>.None();
	}

	public static List<Purchasable> GetMockCatalogue()
	{
		List<Purchasable> mockCatalogue = new List<Purchasable>();
		// Builds up to ten placeholder entries with a fixed price string. Each IAP used needs at
		// least one payout, because its first payout type forms the name.
		int limit = Mathf.Min(10, m_metadata.iaps.Length);
		for (int i = 0; i < limit; ++i)
		{
			IAP IAP = m_metadata.iaps[i];
			mockCatalogue.Add(new Purchasable("mock_" + IAP.m_payouts[0].Type.ToString(), "£0.99", IAP));
		}

		return mockCatalogue;
	}
	
	public static Maybe<string> GetActiveIndicatorTextKey()
	{
		long serverTime = ServerTime.GetServerTimeEpochOrDefault();

		for (int i = 0; i < m_sortedIndicators.Count; ++i)
		{
			// Start is inclusive and end is exclusive. With start 100 and end 200, a server time
			// of 200 no longer matches.
			if (m_sortedIndicators[i].startEpoch <= serverTime &&
				m_sortedIndicators[i].endEpoch > serverTime)
			{
				return Maybe<string>.Some(m_sortedIndicators[i].masterTextKey);
			}
		}

		return Maybe<string>.None();
	}
}
