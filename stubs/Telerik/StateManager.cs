// Stand-in for the rich-text editor library (Telerik.Web): written from the plug-in's calls only.
using System;
using System.Collections.Generic;
using System.Web.UI;

namespace Telerik.Web
{
	/// <summary>
	/// Base of settings objects that keep their values in a view state bag.
	/// </summary>
	public class StateManager : IStateManager
	{
		private readonly StateBag _viewState = new StateBag();

		protected StateBag ViewState
		{
			get { return _viewState; }
		}

		bool IStateManager.IsTrackingViewState
		{
			get { return ((IStateManager)_viewState).IsTrackingViewState; }
		}

		void IStateManager.LoadViewState(object state)
		{
			((IStateManager)_viewState).LoadViewState(state);
		}

		object IStateManager.SaveViewState()
		{
			return ((IStateManager)_viewState).SaveViewState();
		}

		void IStateManager.TrackViewState()
		{
			((IStateManager)_viewState).TrackViewState();
		}
	}

	/// <summary>
	/// Names the embedded script a control type registers with the ScriptManager.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class ClientScriptResourceAttribute : Attribute
	{
		public ClientScriptResourceAttribute(string resourceName)
		{
			ResourceName = resourceName;
		}

		public string ResourceName { get; private set; }
	}

	public static class ScriptObjectBuilder
	{
		/// <summary>
		/// The script references a control type registers: one for each ClientScriptResource
		/// attribute on the type or its base types, base types first.
		/// </summary>
		public static IEnumerable<ScriptReference> GetScriptReferences(Type type)
		{
			List<ScriptReference> references = new List<ScriptReference>();
			for (Type t = type; t != null; t = t.BaseType)
			{
				foreach (ClientScriptResourceAttribute attribute in t.GetCustomAttributes(typeof(ClientScriptResourceAttribute), false))
				{
					references.Insert(0, new ScriptReference(attribute.ResourceName, t.Assembly.FullName));
				}
			}
			return references;
		}
	}
}
