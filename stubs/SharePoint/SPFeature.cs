// Stand-in for SharePoint (the host program): feature definitions installed in the farm, and
// features activated at web, site, web application and farm level, with their receivers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
	public enum SPFeatureScope
	{
		Farm,
		WebApplication,
		Site,
		Web
	}

	public class SPFeatureDefinition
	{
		public Guid Id { get; internal set; }
		public SPFeatureScope Scope { get; internal set; }
		public string RootDirectory { get; internal set; }
		public string ReceiverAssembly { get; internal set; }
		public string ReceiverClass { get; internal set; }

		/// <summary>
		/// Creates the receiver named by the definition, or null when it names none, and hands
		/// it the event.
		/// </summary>
		internal void Raise(SPFeature feature, Action<SPFeatureReceiver, SPFeatureReceiverProperties> call)
		{
			if (string.IsNullOrEmpty(ReceiverClass))
			{
				return;
			}
			Type type = Type.GetType(ReceiverClass + ", " + ReceiverAssembly, true);
			SPFeatureReceiver receiver = (SPFeatureReceiver)Activator.CreateInstance(type, true);
			call(receiver, new SPFeatureReceiverProperties(this, feature));
		}
	}

	public class SPFeatureDefinitionCollection
	{
		private readonly Dictionary<Guid, SPFeatureDefinition> _definitions = new Dictionary<Guid, SPFeatureDefinition>();

		public SPFeatureDefinition this[Guid featureId]
		{
			get
			{
				SPFeatureDefinition definition;
				return _definitions.TryGetValue(featureId, out definition) ? definition : null;
			}
		}

		/// <summary>
		/// Installs the feature described by a Feature.xml file; its folder is the feature's root
		/// directory.
		/// </summary>
		public SPFeatureDefinition Add(string relativePathToFeatureManifest, Guid solutionId, bool force)
		{
			XmlDocument manifest = new XmlDocument();
			manifest.Load(relativePathToFeatureManifest);
			XmlElement root = manifest.DocumentElement;
			SPFeatureDefinition definition = new SPFeatureDefinition();
			definition.Id = new Guid(root.GetAttribute("Id"));
			definition.Scope = (SPFeatureScope)Enum.Parse(typeof(SPFeatureScope), root.GetAttribute("Scope"));
			definition.ReceiverAssembly = root.GetAttribute("ReceiverAssembly");
			definition.ReceiverClass = root.GetAttribute("ReceiverClass");
			definition.RootDirectory = Path.GetDirectoryName(Path.GetFullPath(relativePathToFeatureManifest));
			if (_definitions.ContainsKey(definition.Id) && !force)
			{
				throw new SPException("The feature " + definition.Id + " is already installed.");
			}
			_definitions[definition.Id] = definition;
			definition.Raise(null, delegate(SPFeatureReceiver receiver, SPFeatureReceiverProperties properties) { receiver.FeatureInstalled(properties); });
			return definition;
		}

		public void Remove(Guid featureId, bool force)
		{
			SPFeatureDefinition definition = this[featureId];
			if (definition == null)
			{
				throw new SPException("The feature " + featureId + " is not installed.");
			}
			definition.Raise(null, delegate(SPFeatureReceiver receiver, SPFeatureReceiverProperties properties) { receiver.FeatureUninstalling(properties); });
			_definitions.Remove(featureId);
		}
	}

	public class SPFeature
	{
		internal SPFeature(Guid definitionId)
		{
			DefinitionId = definitionId;
		}

		public Guid DefinitionId { get; private set; }

		/// <summary>
		/// The installed definition; null once it is uninstalled.
		/// </summary>
		public SPFeatureDefinition Definition
		{
			get { return SPFarm.Local.FeatureDefinitions[DefinitionId]; }
		}
	}

	/// <summary>
	/// The features activated on one web, site collection, web application or farm.
	/// </summary>
	public class SPFeatureCollection
	{
		private readonly Dictionary<Guid, SPFeature> _features = new Dictionary<Guid, SPFeature>();

		/// <summary>
		/// The activated feature, or null when it is not active here.
		/// </summary>
		public SPFeature this[Guid featureId]
		{
			get
			{
				SPFeature feature;
				return _features.TryGetValue(featureId, out feature) ? feature : null;
			}
		}

		public SPFeature Add(Guid featureId)
		{
			SPFeatureDefinition definition = SPFarm.Local.FeatureDefinitions[featureId];
			if (definition == null)
			{
				throw new SPException("The feature " + featureId + " is not installed.");
			}
			if (_features.ContainsKey(featureId))
			{
				throw new SPException("The feature " + featureId + " is already activated.");
			}
			SPFeature feature = new SPFeature(featureId);
			definition.Raise(feature, delegate(SPFeatureReceiver receiver, SPFeatureReceiverProperties properties) { receiver.FeatureActivated(properties); });
			_features[featureId] = feature;
			return feature;
		}

		public void Remove(Guid featureId)
		{
			SPFeature feature = this[featureId];
			if (feature == null)
			{
				throw new SPException("The feature " + featureId + " is not activated.");
			}
			if (feature.Definition != null)
			{
				feature.Definition.Raise(feature, delegate(SPFeatureReceiver receiver, SPFeatureReceiverProperties properties) { receiver.FeatureDeactivating(properties); });
			}
			_features.Remove(featureId);
		}
	}

	public class SPFeatureReceiverProperties
	{
		internal SPFeatureReceiverProperties(SPFeatureDefinition definition, SPFeature feature)
		{
			Definition = definition;
			Feature = feature;
		}

		public SPFeatureDefinition Definition { get; private set; }
		public SPFeature Feature { get; private set; }
	}

	/// <summary>
	/// Handles a feature's events. A receiver overrides the events it needs; the others do
	/// nothing.
	/// </summary>
	public abstract class SPFeatureReceiver
	{
		public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
		{
		}

		public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties)
		{
		}

		public virtual void FeatureInstalled(SPFeatureReceiverProperties properties)
		{
		}

		public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties)
		{
		}
	}

	/// <summary>
	/// The farm: its installed feature definitions.
	/// </summary>
	public class SPFarm
	{
		private static readonly SPFarm _local = new SPFarm();
		private readonly SPFeatureDefinitionCollection _featureDefinitions = new SPFeatureDefinitionCollection();

		public static SPFarm Local
		{
			get { return _local; }
		}

		public SPFeatureDefinitionCollection FeatureDefinitions
		{
			get { return _featureDefinitions; }
		}
	}
}
