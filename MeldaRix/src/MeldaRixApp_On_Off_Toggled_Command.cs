/*
 * Ribbon command shared by both On/Off buttons; it only forwards to Toggle through the static
 * instance.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace PRIVELOR
{
	[Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	internal class MeldaRixApp_On_Off_Toggled_Command : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			MeldaRixApp.m_thisApp.Toggle(commandData);

			return Result.Succeeded;
		}
	}
}
