/*
 * Adds a read-write Visible flag to the action editor interface.
 */
namespace ZalneLix.QueryManager.QMActions.Components
{
	partial interface IQMAActionEditor 
	{
		bool Visible { get; set; }
} 
}
