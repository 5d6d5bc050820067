/*
 * A SQLite table row for a parent user: an auto-numbered ID, a PIN code and a first and last name.
 */
using SQLite;

namespace LearningDiary
{

	public class Parent
	{
		[PrimaryKey, AutoIncrement]
		public int ParentUserId { get; set; }

		public string ParentPINCode { get; set; }

		public string ParentFirstName { get; set; }

		public string ParentLastName { get; set; }
	}
}
