/*
 * Caches Animation objects parsed from XML text fetched through ResourcesProvider, with an
 * optional limit on how many entries the LRU cache holds.
 */
using UnityEngine;

namespace QuavoTo
{

	public class SharedAnimations : SharedResources<Animation>
	{
		protected int m_limitCount = 0; // <= 0 for no limitation

		protected override bool ResourceLoad(string name, ref Animation anim)
		{
			string text = ResourcesProvider.LoadText(name);
			if (string.IsNullOrEmpty(text))
				return false;
			anim = new Animation();
			return anim.LoadXML(text);
		}

		// get or set limit count
		public int LimitCount
		{
			// Setting the limit evicts the oldest entries at once if the cache is now full.
			set { m_limitCount = value; UnloadLeastUsed(); }
			get { return m_limitCount; }
		}

		protected override bool IsCacheFull()
		{
			// With a limit of 3 and three cached entries the cache counts as full, so the next new
			// load evicts one first.
			return m_limitCount > 0 && m_lru.Count >= m_limitCount;
		}
	}

}
