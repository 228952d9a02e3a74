/*
 * Request kinds for account notes: fetch all, add, delete or edit.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	public enum EAccountNoteRequest
	{
		RequestAll = 0,
		Add = 1,
		Delete = 2,
		Edit = 3
	}
}
