// Stand-in for Syncfusion's RadialList (Syncfusion.Windows.Controls.Navigation), the items control in
// SfRadialSlider's template that places the dial's ticks and labels around a circle: each item sits
// on the rim at its angle (degrees clockwise from the top), ticks also turned to point outwards.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syncfusion.Windows.Controls.Navigation
{
    public class RadialList : ItemsControl
    {
        private readonly List<double> angles = new List<double>();

        static RadialList()
        {
            ItemsPanelProperty.OverrideMetadata(typeof(RadialList),
                new FrameworkPropertyMetadata(new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Canvas)))));
        }

        /// <summary>Whether each item is turned by its angle (ticks) or stays upright (labels).</summary>
        internal bool RotateItems { get; set; }

        internal void SetEntries(IList<UIElement> elements, IList<double> elementAngles)
        {
            Items.Clear();
            angles.Clear();
            angles.AddRange(elementAngles);
            foreach (var element in elements)
            {
                Items.Add(element);
            }
            InvalidateArrange();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size arranged = base.ArrangeOverride(finalSize);
            double radius = Math.Min(finalSize.Width, finalSize.Height) / 2;
            for (int i = 0; i < Items.Count && i < angles.Count; i++)
            {
                if (!(Items[i] is UIElement element)) continue;
                Size size = element.DesiredSize;
                double theta = angles[i] * Math.PI / 180;
                double rho = radius - Math.Max(size.Width, size.Height) / 2;
                double x = finalSize.Width / 2 + rho * Math.Sin(theta) - size.Width / 2;
                double y = finalSize.Height / 2 - rho * Math.Cos(theta) - size.Height / 2;

                // The same transform objects are updated each pass, so arranging never re-triggers layout.
                if (!(element.RenderTransform is TransformGroup group) || group.Children.Count != 2)
                {
                    group = new TransformGroup();
                    group.Children.Add(new RotateTransform());
                    group.Children.Add(new TranslateTransform());
                    element.RenderTransform = group;
                }
                var rotate = (RotateTransform)group.Children[0];
                rotate.Angle = RotateItems ? angles[i] : 0;
                rotate.CenterX = size.Width / 2;
                rotate.CenterY = size.Height / 2;
                var translate = (TranslateTransform)group.Children[1];
                translate.X = x;
                translate.Y = y;
            }
            return arranged;
        }
    }
}
