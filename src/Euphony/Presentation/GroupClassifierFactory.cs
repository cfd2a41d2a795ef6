/*
 * Keeps one shared instance of each group classifier, keyed by the name the classifier reports,
 * and hands it out by name. The table is filled with the built-in classifiers on first access to
 * Instance.
 */
using System;
using System.Collections;

using EuphonyApi.Presentation;

using Euphony.Presentation.GroupClassifiers;

namespace Euphony.Presentation
{
	public class GroupClassifierFactory
	{
		private Hashtable _classifiers = new Hashtable();

		private static GroupClassifierFactory _instance;

		public void Add(GroupClassifierBase classifier)
		{
			// A classifier whose name is already present replaces the earlier one.
			_classifiers[classifier.GetName()] = classifier;
		}

		public static GroupClassifierFactory Instance
		{
			get
			{
				if(_instance == null)
				{
					_instance = new GroupClassifierFactory();
					_instance.Add(new GCArtist());
					_instance.Add(new GCLabel());
					_instance.Add(new GCNull());
					_instance.Add(new GCTitle());
					_instance.Add(new GCYear());
				}
				return _instance;
			}
		}

		public GroupClassifierBase Create(string name)
		{
			// The key compare is case-sensitive, and the same object is returned on every call, so
			// categories that use one classifier name share a single instance.
			GroupClassifierBase classifier = (GroupClassifierBase)_classifiers[name];
			if(classifier == null)
				throw new ApplicationException("group classifier not found");

			return classifier;
		}
	}
}
