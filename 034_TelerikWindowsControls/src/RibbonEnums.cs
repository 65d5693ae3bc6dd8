using System.Windows.Controls;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The size a ribbon button is shown in.
    /// </summary>
    public enum ButtonSize
    {
        Large,
        Medium,
        Small
    }

    /// <summary>
    /// The group variant from which a ribbon button or panel collapses to a smaller form.
    /// </summary>
    public enum CollapseThreshold
    {
        Never,
        WhenGroupIsMedium,
        WhenGroupIsSmall
    }

    /// <summary>
    /// The size steps of a ribbon group, from the full form to the collapsed button. The groups
    /// panel only moves a group to a larger value when space runs short, so the order is the
    /// shrinking order.
    /// </summary>
    public enum RibbonGroupVariant
    {
        Large,
        Medium,
        Small,
        Collapsed
    }

    /// <summary>
    /// Where the quick access toolbar is hosted.
    /// </summary>
    public enum QuickAccessToolBarPosition
    {
        AboveRibbon,
        BelowRibbon,
        NotHosted
    }

    /// <summary>
    /// The role of a child of the ribbon's title bar panel.
    /// </summary>
    public enum RibbonTitleBarElement
    {
        ContextualGroupsPanel,
        QuickAccessToolBar,
        WindowTitle
    }

    /// <summary>
    /// A ribbon button that changes size with its group.
    /// </summary>
    public interface IRibbonButton
    {
        ButtonSize Size { get; set; }

        ButtonSize CurrentSize { get; }

        string Text { get; set; }

        ImageSource SmallImage { get; set; }

        ImageSource LargeImage { get; set; }

        CollapseThreshold CollapseToMedium { get; set; }

        CollapseThreshold CollapseToSmall { get; set; }

        TextBlock TextRow1Element { get; }

        TextBlock TextRow2Element { get; }
    }

    /// <summary>
    /// A control that follows the variant of the ribbon group holding it.
    /// </summary>
    public interface IVariantControl
    {
        void SetVariant(RibbonGroupVariant variant);
    }
}

namespace Telerik.Windows.Controls.RibbonView.KeyTips
{
    /// <summary>
    /// What a key tip stands for; it decides where the tip is placed.
    /// </summary>
    internal enum KeyTipType
    {
        ApplicationMenu,
        Backstage,
        BackstageItem,
        Gallery,
        LargeButton,
        MediumButton,
        QuickAccessItem,
        RibbonGroup,
        SmallButton,
        TabItem,
        Unknown
    }
}
