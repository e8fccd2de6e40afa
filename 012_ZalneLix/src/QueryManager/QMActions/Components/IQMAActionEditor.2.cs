namespace ZalneLix.QueryManager.QMActions.Components
{
	interface IQMAActionEditor 
	{
		string GetActionParams();

		/// <summary>
		/// readFromConfig selects whether the editor loads saved settings for ActionQueryId.
		/// </summary>
		void InitializeEditor(int ActionQueryId, bool readFromConfig);

		bool Visible { get; set; }
} 
}
