using System;
using System.Collections;
using System.Web;
using System.Xml.Serialization;

namespace ZalneLix.SEO.URLProvider.Config
{
	[Serializable]
    public class PluginCollection : CollectionBase
    {
		#region Public Methods
		/// <summary>
		/// A configuration whose assembly name is already present replaces the existing entry, which
		/// is removed before the new one is appended.
		/// </summary>
		public virtual void Add(PluginConfiguration r)
		{
			foreach (PluginConfiguration current in this.InnerList)
			{
				if ((current != null) && (current.PluginAssemblyName == r.PluginAssemblyName))
				{
					// Leaving the loop right after Remove keeps the foreach from continuing over a
					// changed list.
					InnerList.Remove(current);
					break;
				}
			}

			InnerList.Add(r);
		}

		#endregion

		#region Public Properties
		public PluginConfiguration this[int index]
		{
			get
			{
				return (PluginConfiguration) InnerList[index];
			}
			set
			{
				InnerList[index] = value;
			}
		}

		#endregion
	}
}
