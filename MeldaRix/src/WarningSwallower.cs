using Autodesk.Revit.DB;

namespace PRIVELOR
{
	// The failure proprocessor to remove the warning pop-ups
	public class WarningSwallower : IFailuresPreprocessor
	{
		public FailureProcessingResult PreprocessFailures(FailuresAccessor a)
		{
			// inside event handler, get all warnings
			System.Collections.Generic.IList<FailureMessageAccessor> failures = a.GetFailureMessages();
			
			foreach (FailureMessageAccessor f in failures)
			{
				// Only warnings are deleted. Errors remain, and Continue lets processing go on
				// with them.
				if (f.GetSeverity() == FailureSeverity.Warning) 
				{ a.DeleteWarning(f); } // remove warning
			}
			return FailureProcessingResult.Continue;
		}
	}
}
