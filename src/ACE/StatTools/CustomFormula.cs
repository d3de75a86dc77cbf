/*
 * Holds one formula's name and its text as a pair.
 */
namespace ACE.StatTools
{
	public class CustomFormula
	{
		public string FormulaName { get; set; }
		public string FormulaText { get; set; }
	}
}
