/*
 * Draws a pulsing, see-through copy of one element over another element, shifted by a settable
 * offset. The constructor paints a rectangle with a VisualBrush of the source element and starts
 * an endless opacity animation on that brush. Setting LeftOffset or TopOffset asks the containing
 * AdornerLayer to update, which makes WPF call GetDesiredTransform again and apply the base
 * transform followed by a translation by the offsets. The rectangle is the only visual child, and
 * it is measured and arranged to the adorner's own size.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

#endregion

namespace Talrotro.EMSX.ControlPanel.Widget.Controls
{
    public class DropPreviewAdorner : Adorner {
        private readonly Rectangle child;
        private double leftOffset;
        private double topOffset;

        public DropPreviewAdorner(UIElement adornedElement, UIElement adorningElement)
            : base(adornedElement) {
            // A VisualBrush draws the element's live rendering, so the preview copies its current
            // look rather than holding a snapshot.
            var adorningBrush = new VisualBrush(adorningElement);

            child = new Rectangle();
            // The size is read once from the element's last layout; later resizes of the source
            // element do not change the rectangle.
            child.Width = adorningElement.RenderSize.Width;
            child.Height = adorningElement.RenderSize.Height;
            child.Fill = adorningBrush;
            // With hit testing off, mouse input passes through the preview to the elements beneath
            // it.
            child.IsHitTestVisible = false;
            AddVisualChild(child);

            // Opacity rises from 0.3 to 1.0 in one second and falls back, giving a two-second
            // pulse that lasts until the adorner is removed from its layer.
            var animation = new DoubleAnimation(0.3, 1.0, new Duration(TimeSpan.FromSeconds(1.0))) {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever
            };
            // The brush is animated rather than the rectangle, so the rectangle's own Opacity
            // stays at its default.
            adorningBrush.BeginAnimation(Brush.OpacityProperty, animation);
            // Passing null removes the endless animation once the adorner leaves the tree.
            Unloaded += (sender, e) => adorningBrush.BeginAnimation(Brush.OpacityProperty, null);
        }

        public double LeftOffset {
            get { return leftOffset; }
            set {
                leftOffset = value;
                UpdatePosition();
            }
        }

        public double TopOffset {
            get { return topOffset; }
            set {
                topOffset = value;
                UpdatePosition();
            }
        }

        /// <summary>
        /// Fixed at one to match GetVisualChild, which returns the rectangle for every index.
        /// </summary>
        protected override int VisualChildrenCount {
            get { return 1; }
        }

        /// <summary>
        /// With offsets 40 and 25, the preview sits 40 units right of and 25 units below the place
        /// the base transform puts it.
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform) {
            return new GeneralTransformGroup {
                Children = {
                    base.GetDesiredTransform(transform),
                    new TranslateTransform(LeftOffset, TopOffset)
                }
            };
        }

        protected override Size MeasureOverride(Size constraint) {
            child.Measure(constraint);
            return child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize) {
            child.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index) {
            return child;
        }

        /// <summary>
        /// This does nothing until the adorner has been added to a layer, so offsets set before
        /// then only take effect on the next layer update.
        /// </summary>
        private void UpdatePosition() {
            var layer = Parent as AdornerLayer;
            if (layer != null) {
                layer.Update(AdornedElement);
            }
        }
    }
}
