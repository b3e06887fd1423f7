/*
 * Lets a Dictionary pass through XmlSerializer by writing each pair as an item element that holds
 * a key element and a value element, each filled by its own XmlSerializer for TKey or TValue.
 * ReadXml reads the same shape back. The case-insensitive subclass passes OrdinalIgnoreCase, so
 * keys that differ only in case share one entry.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Cymetra.And.Packaging
{
	/// <summary>
	/// A dictionary that XmlSerializer can write and read, as &lt;item&gt;&lt;key/&gt;&lt;value/&gt;&lt;/item&gt; elements.
	/// </summary>
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
	{
		public SerializableDictionary()
		{
		}

		public SerializableDictionary(IEqualityComparer<TKey> comparer)
			: base(comparer)
		{
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			var keySerializer = new XmlSerializer(typeof(TKey));
			var valueSerializer = new XmlSerializer(typeof(TValue));

			// An empty wrapper element such as <x/> has no end tag, so reading past it and
			// returning is all that is needed.
			bool empty = reader.IsEmptyElement;
			reader.Read();
			if (empty)
			{
				return;
			}

			reader.MoveToContent();
			// Loops while the next content node is an element, and each must be an item holding
			// key then value in that order, or ReadStartElement throws.
			while (reader.NodeType == XmlNodeType.Element)
			{
				reader.ReadStartElement("item");
				reader.ReadStartElement("key");
				var key = (TKey)keySerializer.Deserialize(reader);
				reader.ReadEndElement();
				reader.ReadStartElement("value");
				var value = (TValue)valueSerializer.Deserialize(reader);
				reader.ReadEndElement();
				reader.ReadEndElement();
				reader.MoveToContent();

				// Indexer assignment means a repeated key keeps its last value instead of
				// throwing, as Add would.
				this[key] = value;
			}
			// Consumes the wrapper's end tag, so the caller's reader stands after this dictionary.
			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			var keySerializer = new XmlSerializer(typeof(TKey));
			var valueSerializer = new XmlSerializer(typeof(TValue));

			// No wrapper element is written here, because XmlSerializer writes it around this
			// output.
			foreach (KeyValuePair<TKey, TValue> pair in this)
			{
				writer.WriteStartElement("item");
				writer.WriteStartElement("key");
				keySerializer.Serialize(writer, pair.Key);
				writer.WriteEndElement();
				writer.WriteStartElement("value");
				valueSerializer.Serialize(writer, pair.Value);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
		}
	}

	public class SerializableDictionaryWithCaseInsensitiveStringKey<TValue> : SerializableDictionary<string, TValue>
	{
		public SerializableDictionaryWithCaseInsensitiveStringKey()
			: base(System.StringComparer.OrdinalIgnoreCase)
		{
		}
	}
}
