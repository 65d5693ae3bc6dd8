namespace Telerik.Windows.Controls.Map
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    public struct Location { public static readonly Location Empty = new Location(); }
    public class LocationRect { }
    public class ZoomRange { public static readonly ZoomRange Empty = new ZoomRange(); }
    public class HotSpot { }
    public enum DataMember { ZoomLevel, MinScale, MaxScale }
    public interface IMapPropertyAccessor { }
    public interface IClusterGenerator { }
    public enum ClusterState { None, Collapsed, Expanded }
    public interface ILayer
    {
        void MultiscaleImage_MotionFinished(object sender, RoutedEventArgs e);
        void MultiscaleImage_ViewportChanged(object sender, RoutedEventArgs e);
    }
    public interface IMapShapeColorizer { }
    public interface IMapItemsVirtualizationSource { }
    public interface ISpatialReference { }
    public class MercatorProjection : ISpatialReference { }
    public enum ArrowDirection { Left, Up, Right, Down }
    public class RadMap : Control { }
    public class MapLayerCell { }
    public class MapShapeData { }
    public class MapShapeFill { }
    public class MapLegend : Control { }
    public class MapItemsCollection : System.Collections.ObjectModel.ObservableCollection<object> { }
    public class MapItemsRequestEventArgs : EventArgs { }
    public delegate void MapItemsRequestEventArgsEventHandler(object sender, MapItemsRequestEventArgs e);
    public class MapShapeOperationEventArgs : EventArgs { }
    public class ExtendedDataProvider { }
    public class ZoomLevelGridCollection { }
    public abstract class TiledMapSource
    {
        public virtual void Initialize()
        {
        }

        protected abstract Uri GetTile(int tileLevel, int tilePositionX, int tilePositionY);
    }
    public abstract class TiledProvider : DependencyObject
    {
        public virtual ISpatialReference SpatialReference { get { return null; } }
    }
    public abstract class MapBaseControl : Control
    {
        protected virtual void OnMapInitialize(RadMap oldMapControl, RadMap newMapControl)
        {
        }
    }
    public class CommandDescription { }
    public abstract class AsyncReaderBase : DependencyObject
    {
        public abstract int ReadAsync();

        public abstract int ReadAsync(object userState);
    }
    public abstract class AsyncFileReaderBase : AsyncReaderBase { }
    public class BackgroundReaderBaseParameters { }
    public class BackgroundFileReaderBaseParameters : BackgroundReaderBaseParameters { }
    public class ReadShapeDataCompletedEventArgs : EventArgs { }
    public class PreviewReadShapeDataCompletedEventArgs : EventArgs { }
}

namespace Telerik.Windows.Controls.Animation
{
}
