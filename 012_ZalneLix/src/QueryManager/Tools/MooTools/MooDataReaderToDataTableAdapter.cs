using System;
using System.Data;
using System.Data.Common;

namespace ZalneLix.QueryManager.Tools.MooTools {
	/// <summary>
	/// This utility class provides an easy mechanism to fill a DataTable's columns
	/// to match the output columns of a IDataReader's as well as populating
	/// the DataTable's rows from the output rows of the IDataReader
	/// </summary>
	public abstract class MooDataReaderToDataTableAdapter {
		/// <summary>
		/// Returns the number of rows added to the table, as reported by DbDataAdapter.Fill;
		/// columns the table lacks are created from the reader's schema.
		/// </summary>
		public static int FillDataTableFromReader(DataTable dataTable, IDataReader dataReader)
		{
			MooDataReaderToDataTableAdapterInternal internalData = new MooDataReaderToDataTableAdapterInternal();
			return internalData.FillFromReader(dataTable, dataReader);
		}
		//-------------------------------------------------------------------
		private class MooDataReaderToDataTableAdapterInternal : DbDataAdapter 
		{
			public int FillFromReader(DataTable dataTable, IDataReader dataReader)
			{
				return base.Fill(dataTable, dataReader);
			}
			/// <summary>
			/// The update members must be overridden because they are abstract, but this adapter
			/// only fills, so they are never meant to run.
			/// </summary>
			protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
			{
				return (RowUpdatedEventArgs)new EventArgs();
			}
			protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
			{
				return (RowUpdatingEventArgs)new EventArgs();
			}
			protected override void OnRowUpdated(RowUpdatedEventArgs value)
			{
			}
			protected override void OnRowUpdating(RowUpdatingEventArgs value)
			{
			}
		}
	}
}
