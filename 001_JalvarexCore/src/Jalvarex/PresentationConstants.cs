/*
 * Shared navigation bundles and presentation hints that tell the presenter how to show a view
 * model: open new, replace the top or the root, present modally, or open or close the side panel.
 */
using System.Collections.Generic;
using MvvmCross.ViewModels;

namespace Jalvarex
{
    public static class PresentationConstants
    {
        /// <summary>
        /// Each bundle carries one marker key with a null value, so the key alone names the
        /// presentation.
        /// </summary>
        public static readonly MvxBundle OpenNewBundle = new MvxBundle(new Dictionary<string, string> { { "OpenNew", null } });
        public static readonly MvxBundle ReplaceTopBundle = new MvxBundle(new Dictionary<string, string> { { "ReplaceTop", null } });
        public static readonly MvxBundle ReplaceRootBundle = new MvxBundle(new Dictionary<string, string> { { "ReplaceRoot", null } });

        public static readonly MvxBundle PresentModalBundle = new MvxBundle(new Dictionary<string, string> { { "PresentModal", null } });
        /// <summary>
        /// Uses the same PresentModal key as PresentModalBundle, but its value names a
        /// cross-dissolve transition.
        /// </summary>
        public static readonly MvxBundle PresentModalCrossDissolveBundle = new MvxBundle(new Dictionary<string, string> { { "PresentModal", "ModalTransitionCrossDissolve" } });


        public static readonly MvxBundle CloseSidePanelBundle = new MvxBundle(new Dictionary<string, string> { { "CloseSidePanel", null } });
        public static readonly MvxBundle OpenSidePanelBundle = new MvxBundle(new Dictionary<string, string> { { "OpenSidePanel", null } });

        /// <summary>
        /// Hint wrapping one of the bundles above, so side-panel requests can be sent as
        /// presentation hints.
        /// </summary>
        public class MyHint : MvxPresentationHint
        {
            public MyHint(MvxBundle body) : base(body)
            {
            }
        }
        public static MvxPresentationHint OpenSidePanelHint = new MyHint(OpenSidePanelBundle);
        public static MvxPresentationHint CloseSidePanelHint = new MyHint(CloseSidePanelBundle);
    }
}
