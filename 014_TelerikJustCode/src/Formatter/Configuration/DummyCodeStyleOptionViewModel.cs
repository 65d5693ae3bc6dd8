/*
 * Placeholder option row whose base receives null for the metadata, setting, formatter and dialog.
 */
namespace Telerik.JustCode.Formatter.Configuration {
    public class DummyCodeStyleOptionViewModel : CodeStyleOptionViewModel<int> {
        private readonly bool showPreview;

        public DummyCodeStyleOptionViewModel(bool showPreview)
            : base(null, null, null, null) {

            this.showPreview = showPreview;
        }

        public string Preview {
            get {
                // When showPreview is false, Preview is null; otherwise it is a fixed hint text.
                if (!this.showPreview) {
                    return null;
                }
                return "Selecting an option will show code preview here.";
            }
        }
    }
}
