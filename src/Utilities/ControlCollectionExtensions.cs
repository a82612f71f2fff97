namespace Com.Norritor.Cake.CakeApp.Utilities
{
    using System.Windows.Forms;

    public static class ControlCollectionExtensions
    {
        /// <summary>
        /// With dispose false the controls are only removed and stay alive; with true each one is
        /// disposed, which also removes it from the collection.
        /// </summary>
        public static void Clear(this Control.ControlCollection controls, bool dispose)
        {
            if (!dispose)
            {
                controls.Clear();
            }
            else
            {
                // Go backwards through the list. When disposing each control,
                // it will be removed from the controls list, thus shortening it.
                for (var i = controls.Count - 1; i >= 0; i--)
                {
                    controls[i].Dispose();
                }
            }
        }
    }
}
