/*
 * Declares a Button subclass that adds no members or behavior.
 */
using Xamarin.Forms;
using LearningDiary;

namespace LearningDiary
{
	public class CustomButton : Button
	{
		public CustomButton ()
		{
		}
	}
}
