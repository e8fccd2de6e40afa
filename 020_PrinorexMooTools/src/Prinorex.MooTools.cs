/*
 * Provides small helpers: a set view over a dictionary's keys, a way to load an IDataReader into a
 * DataTable, an append-only text logger, and a builder that writes name/value params into an XML
 * config string and reads them back. The set classes keep a reference to the caller's dictionary,
 * so the set and the dictionary see the same keys. MooXmlStringList needs a fixed order of calls:
 * AddParam writes param elements under one config root. The first GetText, GetDoc, enumeration or
 * lookup closes the document, and AddParam throws after that.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;

using System.IO;
using System.Xml;
using System.Xml.XPath;


namespace Prinorex.MooTools
{
	/// <summary>
	/// A set of untyped items; the implementations here keep the items as the keys of an
	/// IDictionary.
	/// </summary>
	public interface IMooSet : ICollection
	{
		void Add(Object item);
		
		void Remove(Object item);
		
		bool Contains(Object item);

        bool IsEmpty();

    }	
	
	
	
	    public abstract class MooDataReaderToDataTableAdapter
	    {


	        /// <summary>
	        /// Returns the number of rows Fill added to the table, using a new private adapter on
	        /// each call.
	        /// </summary>
	        public static int FillDataTableFromReader(DataTable dataTable, IDataReader dataReader)
	        {
	            MooDataReaderToDataTableAdapterInternal internalClass = new MooDataReaderToDataTableAdapterInternal();
	            return internalClass.FillFromReader(dataTable, dataReader);
	        }

	        /// <summary>
	        /// This subclass exists to reach DbDataAdapter's protected Fill(DataTable,
	        /// IDataReader); it sets no commands and is used only for reading.
	        /// </summary>
	        private class MooDataReaderToDataTableAdapterInternal : DbDataAdapter
	        {
	            public int FillFromReader(DataTable dataTable, IDataReader dataReader)
	            {
	                return Fill(dataTable, dataReader);
	            }

	            protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
	            {
	                return (RowUpdatedEventArgs)new EventArgs();
	            }

	            protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
	            {
	                return (RowUpdatingEventArgs)new EventArgs();
	            }

	            /// <summary>
	            /// Does nothing; the reader fill path updates no rows.
	            /// </summary>
	            protected override void OnRowUpdated(RowUpdatedEventArgs value)
	            {
	                return;
	            }

	            protected override void OnRowUpdating(RowUpdatingEventArgs value)
	            {
	                return;
	            }
	        }
	    }
	
	
	
	
        /// <summary>
        /// Read-only view of a dictionary's keys. Lookups, count, copying and enumeration all go to
        /// that dictionary, so later changes to it show through the set.
        /// </summary>
        public class MooImmutableKeySet : ICollection, IMooSet
        {
            protected readonly IDictionary dict;

            public MooImmutableKeySet(IDictionary dict)
            {

                this.dict = dict;
            }

            #region IMooSet Interface

            /// <summary>
            /// Both mutators throw, so an IMooSet reference to this class can only read.
            /// </summary>
            void IMooSet.Add(object item)
            {
                throw new Exception("Immutable!");
            }

            void IMooSet.Remove(object item)
            {
                throw new Exception("Immutable!");
            }

            /// <summary>
            /// IDictionary.Contains tests keys only, never values.
            /// </summary>
            bool IMooSet.Contains(object item)
            {
                return dict.Contains(item);
            }


            #endregion


            #region ICollection Interface

            bool System.Collections.ICollection.IsSynchronized
            {
                get
                {
                    return dict.IsSynchronized;
                }
            }

            int System.Collections.ICollection.Count
            {
                get
                {
                    return dict.Count;
                }
            }

            /// <summary>
            /// Copies only the keys, not DictionaryEntry pairs, starting at index.
            /// </summary>
            void System.Collections.ICollection.CopyTo(Array array, int index)
            {
                dict.Keys.CopyTo(array, index);
            }

            object System.Collections.ICollection.SyncRoot
            {
                get
                {
                    return dict.SyncRoot;
                }
            }

            IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return dict.Keys.GetEnumerator();
            }

            #endregion

            /// <summary>
            /// True exactly when the dictionary has zero entries; public, unlike Count, which is
            /// reached only through ICollection.
            /// </summary>
            public bool IsEmpty()
            {
                bool ret;

                if (dict.Count == 0)
                    ret = true;
                else
                    ret = false;

                return ret;
            
            }


        }

        /// <summary>
        /// Listing IMooSet again makes this class re-implement it, so these Add and Remove replace
        /// the throwing ones for IMooSet calls. Contains, Count and enumeration still come from the
        /// base class.
        /// </summary>
        public class MooKeySet : MooImmutableKeySet , IMooSet
        {
            public MooKeySet(IDictionary dict) : base(dict)
            {
            }

            #region IMooSet Extrinsic Interface

            void IMooSet.Add(object item)
            {
                // Each item becomes a key with a null value; under the IDictionary contract an
                // existing key makes Add throw ArgumentException.
                dict.Add(item, null);
            }

            void IMooSet.Remove(object item)
            {
                dict.Remove(item);
            }

            #endregion
        }	//Class
        
		/// <summary>
		/// Opens, appends and closes the file on each call, so no handle stays open between
		/// entries.
		/// </summary>
		public abstract class MooSimpleLogger
        {

            public static void Log(string FileName, string message)
            {

                StreamWriter w = File.AppendText(FileName);
                try
                {
                    string logLine = message + "\r\n";
                    w.WriteLine(logLine);
                }
                finally
                {
                    // Runs in finally so the file is released even if the write throws.
                    w.Close();
                }

            }        
        
        }	//Class

		/// <summary>
		/// Builds config XML with param elements carrying name and value attributes. It writes
		/// forward-only into an in-memory string and parses that text into an XmlDocument for
		/// reading.
		/// </summary>
		public class MooXmlStringList : IEnumerable
        {

            private StringWriter _writerString;
            private XmlTextWriter _writer;
            private XmlDocument _doc;
            public bool _isClosed = false;
            public bool _isStarted = false;

            public MooXmlStringList()
            {
                _doc = new XmlDocument();
                _doc.XmlResolver = null;
                _writerString = new StringWriter();
                _writer = new XmlTextWriter(_writerString);
                _writer.Formatting = System.Xml.Formatting.Indented;



            }

            /// <summary>
            /// Writes the standalone XML declaration and opens the config root exactly once,
            /// guarded by _isStarted.
            /// </summary>
            private void StartDoc() 
            {
                if (!_isStarted){
                    _writer.WriteStartDocument(true);
                    _writer.WriteStartElement("config", "");
                    _isStarted = true;
                }
            }

            private void CheckClosed()
            {
                if (_isClosed)
                {
                    throw new Exception("Document is closed!");
                }
            } 


            public void AddParam(string name, string value)
            {
                // The root must exist before the first param; CheckClosed then blocks writes once
                // the root is ended.
                StartDoc();
                CheckClosed();

                _writer.WriteStartElement("param");                
                _writer.WriteAttributeString("name", name);
                _writer.WriteAttributeString("value", value);
                _writer.WriteEndElement();
            }

            private void CloseDoc()
            {              
                // Starting first means an empty list still yields a config root with no children.
                StartDoc();
                if (!_isClosed)
                {
                    _writer.WriteEndElement();
                    _writer.WriteEndDocument();
                    _isClosed = true;
                }
            }

            public string GetText()
            {
            
                CloseDoc();
                return _writerString.ToString();
            
            }

            /// <summary>
            /// Appends the XML verbatim and marks the document started and closed, so CloseDoc adds
            /// nothing and AddParam then throws.
            /// </summary>
            public void SetText(string xml)
            {
                _writer.WriteRaw(xml);
                _isStarted = true;
                _isClosed = true;
            }




            public XmlDocument GetDoc()
            {

                // Parses the whole text again on each call, replacing the shared XmlDocument's
                // previous content.
                StringReader r = new StringReader(GetText());
                
                _doc.Load(r);
              
                return _doc;
            
            }

            public IEnumerator GetEnumerator()
            {
                return GetDoc().DocumentElement.GetEnumerator();
            }

            public string GetParamName(XmlNode node)
            {           
                return node.Attributes.GetNamedItem("name").Value;
            }

            public string GetParamValue(XmlNode node)
            {
                return node.Attributes.GetNamedItem("value").Value;
            }

            public string GetParamValue(string name)
            {
                XmlNode node = null;
                // Takes the first param whose name attribute matches; a null name matches an empty
                // one. Example: after AddParam("a","1") and AddParam("a","2"), this returns "1".
                foreach (XmlNode candidate in GetDoc().DocumentElement.SelectNodes("descendant::param"))
                {
                    XmlNode nameAttribute = candidate.Attributes == null ? null : candidate.Attributes.GetNamedItem("name");
                    if (nameAttribute != null && nameAttribute.Value == (name ?? string.Empty))
                    {
                        node = candidate;
                        break;
                    }
                }
                // An absent param returns an empty string, the same as a param with an empty
                // value.
                if(node != null)
                    return GetParamValue(node);
                else
                    return string.Empty;
            }


        }	//Class

	
	
	
}	//Namespace
