/*
 * Declares the context through which one object is saved or loaded. The object writes its named
 * properties with the SetProperty overloads and reads them back with the GetPropertyAs method of
 * the same type. Save and Load drive an XmlWriter or XmlReader and keep a stack of containers.
 * Errors collects ObjectLoadException values raised while loading.
 */
using System;
using System.Collections;
using System.Xml;

namespace SourceCode.Framework
{
	/// <summary>
	/// Reads and writes the properties of one persistable object while it is saved or loaded.
	/// </summary>
	public interface ISerializationInfo : IDisposable
	{
		int Version { get; }
		string CurrentDirectory { get; }
		Stack ContainerStack { get; }
		PersistableContainerObject CurrentContainer { get; }
		ObjectLoadException[] Errors { get; }

		void SetKeepModified(bool value);

		/// <summary>
		/// There is one overload for each stored type, and each has a read-back method of the same
		/// type, for example an int with GetPropertyAsInteger.
		/// </summary>
		void SetProperty(string name, string value, bool preserveFormat);
		void SetProperty(string name, string value);
		void SetProperty(string name, int value);
		void SetProperty(string name, short value);
		void SetProperty(string name, PersistableObject value);
		void SetProperty(string name, Guid value);
		void SetProperty(string name, bool value);
		void SetProperty(string name, long value);
		void SetProperty(string name, decimal value);
		void SetProperty(string name, double value);
		void SetProperty(string name, Enum value);
		void SetProperty(string name, DateTime value);
		/// <summary>
		/// Unlike SetProperty with a PersistableObject, this stores the object as a reference;
		/// IsReferenceProperty answers that question for a name when reading.
		/// </summary>
		void SetPropertyAsReference(string name, PersistableObject value);
		void SetListProperty(string listPropertyName, IEnumerable persistableObjects);
		void SetReferenceListProperty(string listPropertyName, IEnumerable referenceList);

		bool HasProperty(string name);
		bool IsReferenceProperty(string name);
		PersistableObject GetPropertyAsPersistableObject(string name, PersistableObject persistableObject);
		PersistableObject GetPropertyAsPersistableObject(string name);
		string GetPropertyAsString(string name);
		short GetPropertyAsShort(string name);
		int GetPropertyAsInteger(string name);
		/// <summary>
		/// The enum's type must be passed because the return type is only Enum.
		/// </summary>
		Enum GetPropertyAsEnum(string name, Type enumType);
		decimal GetPropertyAsDecimal(string name);
		double GetPropertyAsDouble(string name);
		long GetPropertyAsLong(string name);
		DateTime GetPropertyAsDateTime(string name);
		bool GetPropertyAsBoolean(string name);
		Guid GetPropertyAsGuid(string name);
		void RegisterReferenceProperty(string propertyName, string name);
		void RegisterReferenceProperty(string propertyName);
		ArrayList GetReferenceListProperty(string listPropertyName, IEnumerable lookupList);
		void GetListOfNonPublicPersitableObject(string listPropertyName, IPersistableList listToBePopulated, CreateNonPublicInstance getInstanceHandler);
		void GetListProperty(string listPropertyName, IPersistableList listToBePopulated);

		void Save(PersistableObject persistableObject, XmlWriter writer, bool keepModified);
		PersistableObject Load(PersistableObject instance, XmlReader reader);
		PersistableObject CreateInstance(PersistableContainerObject parent, XmlReader reader);
	}
}
