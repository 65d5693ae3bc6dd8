// TO_FORMAT_PREVIEW: the options dialog's preview pane shows the lines between the markers, formatted
namespace Sample
{
    public class StylePreview
    {
        // PREVIEW_START
        public int Add(int a,int b){return a+b;}
        // PREVIEW_END
    }
}
