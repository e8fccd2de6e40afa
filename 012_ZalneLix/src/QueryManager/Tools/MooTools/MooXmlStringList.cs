/*
 * Builds an XML document with a config root holding param elements that carry name and value
 * attributes, writing it through an XmlTextWriter into an in-memory string. The root opens on the
 * first AddParam and closes on the first GetText, after which AddParam throws. SetText instead
 * writes ready-made XML and marks the document both started and closed. Reading goes through
 * GetDoc, which parses the text again on every call.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;

namespace ZalneLix.QueryManager.Tools.MooTools {
	public class MooXmlStringList : IEnumerable {
		private StringWriter _writerString;
		private XmlTextWriter _writer;
		private XmlDocument _doc;
		public bool _isClosed;
		public bool _isStarted;
		//---------------------------------------
		public MooXmlStringList() {
			this._doc = new XmlDocument();
			this._doc.XmlResolver = null;
			this._writerString = new StringWriter();
			this._writer = new XmlTextWriter(this._writerString);
			this._writer.Formatting = Formatting.Indented;
		}
		//---------------------------------------
		private void StartDoc() {
			if (!this._isStarted) {
				this._writer.WriteStartDocument(true);
				this._writer.WriteStartElement("config", "");
				this._isStarted = true;
			}
		}
		//---------------------------------------
		private void CheckClosed() {
			if (this._isClosed) {
				throw new Exception("Document is closed!");
			}
		}
		//---------------------------------------
		public void AddParam(string name, string value) {
			// StartDoc runs first, so after SetText, where the document already counts as started,
			// the closed check still throws.
			this.StartDoc();
			this.CheckClosed();
			this._writer.WriteStartElement("param");
			this._writer.WriteAttributeString("name", name);
			this._writer.WriteAttributeString("value", value);
			this._writer.WriteEndElement();
		}
		//---------------------------------------
		private void CloseDoc() {
			// Starting here means a list with no params still yields an empty config root.
			this.StartDoc();
			if (!this._isClosed) {
				this._writer.WriteEndElement();
				this._writer.WriteEndDocument();
				this._isClosed = true;
			}
		}
		//---------------------------------------
		public string GetText() {
			this.CloseDoc();
			return this._writerString.ToString();
		}
		//---------------------------------------
		public void SetText(string xml) {
			this._writer.WriteRaw(xml);
			this._isStarted = true;
			this._isClosed = true;
		}
		//---------------------------------------
		public XmlDocument GetDoc() {
			// Each call reloads the same XmlDocument instance, replacing what earlier callers
			// received.
			StringReader reader = new StringReader(this.GetText());
			this._doc.Load(reader);
			return this._doc;
		}
		//---------------------------------------
		public System.Collections.IEnumerator GetEnumerator() {
			return this.GetDoc().DocumentElement.GetEnumerator();
		}
		//---------------------------------------
		public string GetParamName(XmlNode node) {
			return node.Attributes.GetNamedItem("name").Value;
		}
		//---------------------------------------
		public string GetParamValue(XmlNode node) {
			return node.Attributes.GetNamedItem("value").Value;
		}
		//---------------------------------------
		public string GetParamValue(string name)
		{
			// A null name matches a param whose name attribute is empty. The first match wins, and
			// no match returns the empty string, the same result as a param with an empty value.
			string wanted = name ?? string.Empty;
			foreach (XmlNode node in this.GetDoc().DocumentElement.SelectNodes("descendant::param"))
			{
				XmlNode nameAttribute = node.Attributes.GetNamedItem("name");
				if (nameAttribute != null && nameAttribute.Value == wanted)
				{
					return this.GetParamValue(node);
				}
			}
			return string.Empty;
		}
	}
}
