/*
 * Shows a rating as a horizontal row of five star images whose look follows the bindable Value.
 * Changing Value, Gray or Big runs the Value setter, which picks each star's image from its
 * position, the value and the two flags. Measuring and size allocation keep every star square,
 * each one fifth of the width after spacing. Calling EnableTouch lets a tap set Value to the
 * tapped star's 1-based position and raise OnTouch.
 */
using System;
using Xamarin.Forms;

namespace _jalroVo.Custom
{
    public class Stars : StackLayout
    {
        // Enregistrement d'une BindableProperty
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            "Value", typeof(double), typeof(Stars),
            0D, defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnValueChanged);

        // Enregistrement d'une BindableProperty
        public static readonly BindableProperty GrayProperty = BindableProperty.Create(
            "Gray", typeof(bool), typeof(Stars),
            false, BindingMode.TwoWay);

        // Enregistrement d'une BindableProperty
        public static readonly BindableProperty BigProperty = BindableProperty.Create(
            "Big", typeof(bool), typeof(Stars),
            false, defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnBigChanged);

        // Callback appellé quand la valeur change
        private static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((Stars)bindable).Value = (double)newValue;
        }

        // Callback appellé quand la valeur change
        private static void OnBigChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((Stars)bindable).Big = (bool)newValue;
        }

        // Constructeur
        public Stars()
        {
            Orientation = StackOrientation.Horizontal;

            // On dessine les étoiles 
            for (int i = 0; i < 5; i++)
            {
                // The five images are created here, and the Value setter and OnSizeAllocated later
                // reach them by index 0 to 4.
                Image image = new Image()
                {
                    Source = Big ? "star_big_empty.png" : "star_normal_empty.png",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Children.Add(image);
            }
            // Runs the setter now that all five images exist, so the stars match the current Value
            // (0 by default).
            Value = Value; // On pré-remplit les étoiles
        }

        // OnMeasure est la méthode de StakcLayout qui détermine la taille
        // en fonction de la taille disponible. On veut que chaque étoile
        // soit parfaitement carrée
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // Height is forced to one star's width: with width 200 and Spacing 6, (200 - 24) / 5
            // gives 35.2.
            heightConstraint = (widthConstraint - Spacing * 4) / 5D;
            return base.OnMeasure(widthConstraint, heightConstraint);
        }

        // OnSizeAllocated est similaire mais on s'assure qu'il sera bien appliqué
        // aux étoiles.
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			// Skips sizing before the control has a real width, which would give zero or negative
			// star sizes.
			if (width <= 0)
				return;
            double starWidth = (width - Spacing * 4) / 5D;
			for (int i = 0; i < 5; i++)
			{
                Image image = (Image)Children[i];
                image.WidthRequest = starWidth;
                image.HeightRequest = starWidth;
                // Minimum sizes match the request so the layout cannot shrink a star out of
                // square.
                image.MinimumWidthRequest = starWidth;
                image.MinimumHeightRequest = starWidth;
			}
		}

        // On active le toucher des étoiles. La valeur de Value se change
        // au toucher d'une étoile
        public void EnableTouch()
        {
            foreach (View child in Children)
            {
                child.OnTap(async () =>
                {
                    // The index is looked up when the tap happens, so tapping the third star gives
                    // 3.
                    int number = Children.IndexOf(child) + 1;
                    Value = number;
                    // Subscribers get the same whole number that was just stored in Value.
                    OnTouch?.Invoke(number);
                });
            }
        }

        public delegate void OnTouchHandler(int value);
        public event OnTouchHandler OnTouch;

        public bool Gray
        {
            get
            {
                return (bool)GetValue(GrayProperty);
            }
            set
            {
                SetValue(GrayProperty, value);
                // Reassigning Value makes the setter redraw the stars in or out of gray.
                Value = Value;
            }
        }

        public bool Big
        {
            get
            {
                return (bool)GetValue(BigProperty);
            }
            set
            {
                SetValue(BigProperty, value);
                // Reassigning Value makes the setter redraw the stars with big or normal images.
                Value = Value;
            }
        }

        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);

                // The setter returns early until the constructor has added all five images.
                if (Children == null || Children.Count < 5)
                    return;

                for (int i = 0; i < 5; i++)
                {
                    Image image = (Image)Children[i];
                    if (this.Big)
                    {
                        // Big stars have no half image, so a value of 3.5 gives three full stars
                        // and two empty ones.
                        if (value >= i + 1)
                            image.Source = "stars_big_full.png";
                        else
                            image.Source = "star_big_empty.png";
                    }
                    else
                    {
                        // For a value of 3.5, stars 1 to 3 are full, star 4 is half because 3.5 >
                        // 3, and star 5 is empty.
                        if (value >= i + 1)
                            image.Source = Gray ? "star_mini_full_gray.png" : "star_normal_full.png";
                        else if (value > i)
                            image.Source = Gray ? "star_mini_half_gray.png" : "star_normal_half.png";
                        else
                            image.Source = Gray ? "star_mini_empty_gray.png" : "star_normal_empty.png";
                    }
                }
            }
        }
    }
}
