/*
 * Draws a ring with a sweep gradient, an optional solid fill and optional centred text onto a
 * SkiaSharp canvas. Each bindable property's change callback invalidates the surface, and the CLR
 * setters invalidate it again. The next OnPaintSurface then redraws the whole picture from the
 * current property values.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Forms;

namespace _jalroVo.Custom
{
    public class Circle : SKCanvasView
    {
        public enum ColorTypeEnum { GialloVerde, Grigio };

        public static readonly BindableProperty ColorTypeProperty = BindableProperty.Create(nameof(ColorType), typeof(ColorTypeEnum), typeof(Circle), ColorTypeEnum.GialloVerde, BindingMode.TwoWay, propertyChanged: OnChanged);
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(Circle), Color.Transparent, BindingMode.TwoWay, propertyChanged: OnChanged);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Circle), Color.Black, BindingMode.TwoWay, propertyChanged: OnChanged);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Circle), null, BindingMode.TwoWay, propertyChanged: OnChanged);

        static void OnChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as Circle).InvalidateSurface();
        }

        public Circle()
        {
        }

        public ColorTypeEnum ColorType
        {
            get { return (ColorTypeEnum)GetValue(ColorTypeProperty); }
            set { SetValue(ColorTypeProperty, value); InvalidateSurface(); }
        }

        public Color FillColor
        {
            get { return (Color)GetValue(FillColorProperty); }
            set { SetValue(FillColorProperty, value); InvalidateSurface(); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); InvalidateSurface(); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); InvalidateSurface(); }
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            var info = e.Info;
            SKCanvas canvas = e.Surface.Canvas;

            // The surface keeps its old pixels between paints, so it is cleared first or the
            // previous frame would show through.
            canvas.Clear();

            // set up drawing tools
            using (var paint = new SKPaint())
            {
                paint.IsAntialias = true;

                // The first and last stops match, so the sweep has no visible seam where the
                // gradient starts and ends.
                var Colori = new SKColor[] { Colore.Verde.ToSKColor(), Colore.Giallo.ToSKColor(), Colore.Verde.ToSKColor() };

                var center = new SKPoint(info.Rect.MidX, info.Rect.MidY);
                // Integer maths leaves room for the 2-pixel stroke, which is centred on the path:
                // a 101x80 surface gives (80 - 2) / 2 = 39, and 39 plus the outer half of the
                // stroke reaches 40, exactly half of 80.
                var radius = (Math.Min(info.Width, info.Height) - 2) / 2;

                //VERDE GIALLO VERDE
                if (FillColor != (Xamarin.Forms.Color.Transparent))
                {
                    paint.Style = SKPaintStyle.Fill;
                    paint.Color = FillColor.ToSKColor();

                    canvas.DrawCircle(center, radius, paint);
                }

                // The shader is set only after the fill, so the fill uses the plain colour, and
                // the shader then colours the stroke.
                paint.Shader = SKShader.CreateSweepGradient(center, Colori);
                paint.Style = SKPaintStyle.Stroke;
                paint.StrokeWidth = 2;

                canvas.DrawCircle(center, radius, paint);

                if (Text != null)
                {
                    using (var p2 = new SKPaint())
                    {
                        // Pixels per layout unit, so the text stays 14 units tall on any density:
                        // a 200-pixel surface in a view 100 units high gives 28-pixel text.
                        var Ratio = e.Info.Height / Height;

                        p2.Color = TextColor.ToSKColor();
                        p2.TextSize = (float)(14 * Ratio);
                        // A null family name gives the default family in bold.
                        p2.Typeface = SKTypeface.FromFamilyName(null, SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);

                        var bounds = new SKRect();
                        p2.MeasureText(Text, ref bounds);

                        // The measured bounds are relative to the drawing origin, so subtracting
                        // their middle centres the glyphs: on a 100-pixel width with bounds.MidX
                        // of 20, the text starts at x = 30.
                        var xText = info.Width / 2 - bounds.MidX;
                        var yText = info.Height / 2 - bounds.MidY;

                        canvas.DrawText(Text, xText, yText, p2);
                    }
                }
            }
        }
    }
}
