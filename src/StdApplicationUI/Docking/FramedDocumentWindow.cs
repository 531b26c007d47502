/*
 * Document window wrapper tied to its frame: when the frame's lifetime ends, the wrapper's
 * lifetime is terminated, and that destroys the docking window.
 */
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Annotations;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DataFlow;

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking
{
    public class FramedDocumentWindow : FramedWindowBase
    {
        public FramedDocumentWindow(
            Lifetime parentLifetime, 
            [NotNull] DocumentWindow documentWindow, 
            [NotNull] WindowFrame frame)
            : base(parentLifetime, documentWindow, frame)
        {
            Frame.Lifetime.AddAction(() => LifetimeDefinition.Terminate());

            // Closing the frame disposes it, and this subscription ends with the wrapper's own
            // lifetime.
            Frame.Closed.Advise(Lifetime, () => Frame.Dispose());
        }
    }
}
