namespace FabricationPartBrowser
{
    internal class PostCommandWrapper
    {
        /// <summary>
        /// Post a Revit command unless a journal is being played back.
        /// </summary>
        /// <param name="command"></param>
        public static void postCommand(Autodesk.Revit.UI.PostableCommand command)
        {
            // Nothing is posted without a UIApplication or while the cached IsPlayingback flag is
            // set.
            if (GlobalInfo.UIApp != null && GlobalInfo.IsPlayingback == false)
            {
                GlobalInfo.UIApp.PostCommand(Autodesk.Revit.UI.RevitCommandId.LookupPostableCommandId(command));
            }
        }
    }
}
