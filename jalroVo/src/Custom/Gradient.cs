/*
 * SkiaSharp canvas view that fills its whole surface with a color chosen by ColorType. That is
 * either a left-to-right yellow-to-green gradient or a solid color. Changing ColorType invalidates
 * the surface so that OnPaintSurface repaints it, whether the change comes through the bindable
 * property or the CLR setter.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace _jalroVo.Custom
{
    public class Gradient : SKCanvasView
    {
        public enum ColorTypeEnum
        {
            GialloVerde,
            Grigio,
            Rosso,
            Arancio,
            verde,
            grigio
        }

        public static readonly BindableProperty ColorTypeProperty =
            BindableProperty.Create("ColorType", typeof(ColorTypeEnum), typeof(Circle), ColorTypeEnum.GialloVerde,
            propertyChanged: ColorTypeChanged);

        /// <summary>
        /// The redraw is requested from the property-changed callback, so bindings and styles
        /// trigger it as well as the setter.
        /// </summary>
        static void ColorTypeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((Gradient)bindable).InvalidateSurface();
        }

        /// <summary>
        /// The setter invalidates again after SetValue, so a direct assignment can request the
        /// repaint twice.
        /// </summary>
        public ColorTypeEnum ColorType { get => (ColorTypeEnum)GetValue(ColorTypeProperty); set { this.SetValue(ColorTypeProperty, value); InvalidateSurface();  } }


        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            SKImageInfo info = e.Info;
            SKCanvas canvas = e.Surface.Canvas;

            // The canvas is cleared before drawing so that nothing from the previous paint shows
            // through.
            canvas.Clear();

            using (var paint = new SKPaint())
            {
                paint.IsAntialias = true;

                //Coordinates

                var rect = new SKRect(
                            0,
                            0,
                            info.Width,
                            info.Height);

                //Shader
                if (this.ColorType == ColorTypeEnum.GialloVerde)
                {
                    // The gradient runs horizontally along the vertical middle with stops at 0 and
                    // 1. With a width of 200, x=0 is yellow, x=100 is an even blend and x=200 is
                    // green.
                    paint.Shader = SKShader.CreateLinearGradient(
                        new SKPoint(rect.Left, rect.Height / 2),
                        new SKPoint(rect.Right, rect.Height / 2),
                        new SKColor[]
                        {
                            Colore.Giallo.ToSKColor(), Colore.Verde.ToSKColor(),
                        },
                        new float[]
                        {
                            0f,
                            1f,
                        },
                        SKShaderTileMode.Clamp);
                }else if(this.ColorType == ColorTypeEnum.Grigio || this.ColorType == ColorTypeEnum.grigio)
                {
                    // Grigio and grigio both draw the same dark gray.
                    paint.Color = Colore.GrigioScuro.ToSKColor();
                }
                else if (this.ColorType == ColorTypeEnum.verde)
                    paint.Color = Colore.Verde.ToSKColor();
                else if (this.ColorType == ColorTypeEnum.Rosso)
                    paint.Color = Color.Red.ToSKColor();
                else if (this.ColorType == ColorTypeEnum.Arancio)
                    paint.Color = Color.Orange.ToSKColor();

                // The rectangle spans the full pixel size from e.Info, so the fill covers the
                // whole surface.
                canvas.DrawRect(rect, paint);
            }
        }
    }

}
