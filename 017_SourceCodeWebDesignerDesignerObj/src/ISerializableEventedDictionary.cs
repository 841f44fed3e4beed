using System;
using System.Xml;

namespace SourceCode.WebDesigner.Designer.ObjectModel;

/// <summary>
/// An interface that is to define the behaviours associated to a Serializeable EventedDictoinary object.
/// </summary>
public interface ISerializableEventedDictionary
{

  #region Methods

  /// <summary>
  /// Returns the XML representation of this object.
  /// </summary>
  /// <returns></returns>
  string Serialize();

  /// <summary>
  /// Loads the associated serialized data from the reader given.
  /// </summary>
  /// <param name="reader"></param>
  /// <exception cref="InvalidOperationException">Invalid reader provided, cannot read XML given.</exception>
  void LoadFromXML(XmlReader reader);

  #endregion

  #region Properties

  /// <summary>
  /// Gets the key type.
  /// </summary>
  /// <value>The type of the key.</value>
  Type KeyType { get; }

  /// <summary>
  /// Gets the type of the value.
  /// </summary>
  /// <value>The type of the value.</value>
  Type ValueType { get; }

  #endregion Properties

  #region Methods

  /// <summary>
  /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
  /// </summary>
  void Dispose();
  #endregion
}
