/*
 * Builds the gift shop page in code. The page is a scrolling list of gift images grouped under
 * three price headers, followed by eight credit rows, with a special-offer button below the scroll
 * area. The constructor first runs InitializeComponent, which creates every view and stores the
 * tappable images and send buttons in fields. Only after that does it check whether
 * ApplicationName contains "SyraLix" or "bratatec" and replace the Source of the eleven gift
 * images to match. All images are loaded from embedded resource paths through the same
 * ImageResourceExtension steps, and tap and click handlers are attached once, when the helpers
 * create each view.
 */
using System;
using Plugin.InAppBilling;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using FFImageLoading.Forms;
using static BrataTec.App;

namespace BrataTec
{
    public partial class GiftsShopPage : ContentPage
    {
        /// <summary>
        /// These are the gift images of the three price rows. Each is assigned by CreateGiftImage
        /// inside InitializeComponent and is null before that call.
        /// </summary>
        private AnimatedImage champanges;
        private AnimatedImage wine;
        private AnimatedImage margarite;
        private AnimatedImage coffee;
        private AnimatedImage heart;
        private AnimatedImage kiss;
        private AnimatedImage rose;
        private AnimatedImage chocolate;
        private AnimatedImage ring;
        private AnimatedImage crown;
        private AnimatedImage jewelry;
        /// <summary>
        /// These are the SEND buttons of the credit rows, in the order the rows appear on the page.
        /// AddCreditRow returns each one after adding its row.
        /// </summary>
        private Button send10;
        private Button send50;
        private Button send100;
        private Button send300;
        private Button send700;
        private Button send1000;
        private Button send3000;
        private Button send10000;
        /// <summary>
        /// This button is placed after the ScrollView in the page layout rather than inside it, so
        /// it stays below the scrolling list.
        /// </summary>
        private AnimatedButton specialoffer;

        public GiftsShopPage()
        {
            // This call must come first because the variant branches below dereference the image
            // fields, which InitializeComponent assigns. Moving it after the branches would throw
            // a NullReferenceException.
            InitializeComponent();

            // Only the image sources are swapped per variant; sizes, margins, ClassIds and tap
            // handlers set in InitializeComponent stay the same. Any other application name keeps
            // the BrataTec images loaded during construction.
            if (ApplicationName.Contains("SyraLix"))
            {
                // -- ChampangeAndWine Pic --
                ImageResourceExtension champagneImage = new ImageResourceExtension();
                // Only the twelve gift images are replaced for this variant; the credit-row
                // presents and the special-offer button keep their BrataTec resources.
                champagneImage.Source = "SyraLix.Images.Champagne.png";
                // These are the same steps as FromResource, written out inline. The extension
                // resolves the resource path, and the direct cast throws if the result is not an
                // ImageSource.
                champanges.Source = (ImageSource)champagneImage.ProvideValue(new ServiceProvider());

                ImageResourceExtension wineImage = new ImageResourceExtension();
                wineImage.Source = "SyraLix.Images.Wine.png";
                wine.Source = (ImageSource)wineImage.ProvideValue(new ServiceProvider());

                ImageResourceExtension margaritaImage = new ImageResourceExtension();
                margaritaImage.Source = "SyraLix.Images.Margarita.png";
                margarite.Source = (ImageSource)margaritaImage.ProvideValue(new ServiceProvider());

                ImageResourceExtension coffeeImage = new ImageResourceExtension();
                coffeeImage.Source = "SyraLix.Images.Cofee.png";
                coffee.Source = (ImageSource)coffeeImage.ProvideValue(new ServiceProvider());

                // -- HeartAndKisses Pic --
                ImageResourceExtension heartImage = new ImageResourceExtension();
                heartImage.Source = "SyraLix.Images.Heart.png";
                heart.Source = (ImageSource)heartImage.ProvideValue(new ServiceProvider());

                ImageResourceExtension kissImage = new ImageResourceExtension();
                kissImage.Source = "SyraLix.Images.Kiss.png";
                kiss.Source = (ImageSource)kissImage.ProvideValue(new ServiceProvider());

                ImageResourceExtension roseImage = new ImageResourceExtension();
                roseImage.Source = "SyraLix.Images.RoseFlower.png";
                rose.Source = (ImageSource)roseImage.ProvideValue(new ServiceProvider());

                ImageResourceExtension chocolateImage = new ImageResourceExtension();
                chocolateImage.Source = "SyraLix.Images.Chocolate.png";
                chocolate.Source = (ImageSource)chocolateImage.ProvideValue(new ServiceProvider());

                // -- IconsCradit 3Squer --
                ImageResourceExtension ringImage = new ImageResourceExtension();
                ringImage.Source = "SyraLix.Images.Ring.png";
                ring.Source = (ImageSource)ringImage.ProvideValue(new ServiceProvider());

                ImageResourceExtension crownImage = new ImageResourceExtension();
                crownImage.Source = "SyraLix.Images.Crown.png";
                crown.Source = (ImageSource)crownImage.ProvideValue(new ServiceProvider());

                ImageResourceExtension jewelryImage = new ImageResourceExtension();
                jewelryImage.Source = "SyraLix.Images.Jewelry.png";
                jewelry.Source = (ImageSource)jewelryImage.ProvideValue(new ServiceProvider());
            }
            else if (ApplicationName.Contains("bratatec"))
            {
                // The "SyraLix" check runs first, so a name containing both strings takes the
                // branch above. string.Contains compares case-sensitively, so this branch needs
                // the lowercase text. The paths here are the ones InitializeComponent already
                // loaded.
                ImageResourceExtension champagneImage = new ImageResourceExtension();
                champagneImage.Source = "BrataTec.Images.Champagne.png";
                champanges.Source = (ImageSource)champagneImage.ProvideValue(new ServiceProvider());

                ImageResourceExtension wineImage = new ImageResourceExtension();
                wineImage.Source = "BrataTec.Images.Wine.png";
                wine.Source = (ImageSource)wineImage.ProvideValue(new ServiceProvider());

                ImageResourceExtension margaritaImage = new ImageResourceExtension();
                margaritaImage.Source = "BrataTec.Images.Margarita.png";
                margarite.Source = (ImageSource)margaritaImage.ProvideValue(new ServiceProvider());

                ImageResourceExtension coffeeImage = new ImageResourceExtension();
                coffeeImage.Source = "BrataTec.Images.Cofee.png";
                coffee.Source = (ImageSource)coffeeImage.ProvideValue(new ServiceProvider());

                ImageResourceExtension heartImage = new ImageResourceExtension();
                heartImage.Source = "BrataTec.Images.Heart.png";
                heart.Source = (ImageSource)heartImage.ProvideValue(new ServiceProvider());

                ImageResourceExtension kissImage = new ImageResourceExtension();
                kissImage.Source = "BrataTec.Images.Kiss.png";
                kiss.Source = (ImageSource)kissImage.ProvideValue(new ServiceProvider());

                ImageResourceExtension roseImage = new ImageResourceExtension();
                roseImage.Source = "BrataTec.Images.RoseFlower.png";
                rose.Source = (ImageSource)roseImage.ProvideValue(new ServiceProvider());

                ImageResourceExtension chocolateImage = new ImageResourceExtension();
                chocolateImage.Source = "BrataTec.Images.Chocolate.png";
                chocolate.Source = (ImageSource)chocolateImage.ProvideValue(new ServiceProvider());

                // -- IconsCradit 3Squer --
                ImageResourceExtension ringImage = new ImageResourceExtension();
                ringImage.Source = "BrataTec.Images.Ring.png";
                ring.Source = (ImageSource)ringImage.ProvideValue(new ServiceProvider());

                ImageResourceExtension crownImage = new ImageResourceExtension();
                crownImage.Source = "BrataTec.Images.Crown.png";
                crown.Source = (ImageSource)crownImage.ProvideValue(new ServiceProvider());

                ImageResourceExtension jewelryImage = new ImageResourceExtension();
                jewelryImage.Source = "BrataTec.Images.Jewelry.png";
                jewelry.Source = (ImageSource)jewelryImage.ProvideValue(new ServiceProvider());
            }
            
        }

        /// <summary>
        /// Builds the whole view tree and sets it as Content. Headers, gift rows and credit rows
        /// are appended to giftsLayout in on-screen order, so moving an Add call moves that block
        /// on the page. Each gift ClassId pairs the price tier with the image's position in its
        /// row; for example, the third image under €1.99 gets "1.99_3n". The special-offer button
        /// uses EndAndExpand inside pageLayout, which pushes it to the bottom.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Gift Shop";

            var giftsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(20),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            giftsLayout.Children.Add(new Label
            {
                Text = "By sending gifts or credits to a person, you have the chance to chat for free!",
                TextColor = Color.FromHex("#999997"),
                FontSize = 15,
                Margin = new Thickness(20),
                HorizontalTextAlignment = TextAlignment.Center
            });

            giftsLayout.Children.Add(new Label
            {
                Text = "Send Gift",
                FontSize = 16,
                Margin = new Thickness(10),
                TextColor = Color.FromHex("#333333"),
                HorizontalTextAlignment = TextAlignment.Center
            });

            // -- ChampangeAndWine Pic --
            giftsLayout.Children.Add(CreatePriceHeader("€0.99"));

            champanges = CreateGiftImage("BrataTec.Images.Champagne.png", "0.99_1n", 57, 75, new Thickness(-10, 0, 15, 0), champanges_Tapped);
            wine = CreateGiftImage("BrataTec.Images.Wine.png", "0.99_2n", 29, 75, new Thickness(15, 0, 15, 0), wine_Tapped);
            margarite = CreateGiftImage("BrataTec.Images.Margarita.png", "0.99_3n", 54, 69, new Thickness(20, 0, -10, 0), margarite_Tapped);
            coffee = CreateGiftImage("BrataTec.Images.Cofee.png", "0.99_4n", 48, 58, new Thickness(35, 0, 5, 0), coffee_Tapped);

            var drinksLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(15, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            drinksLayout.Children.Add(champanges);
            drinksLayout.Children.Add(wine);
            drinksLayout.Children.Add(margarite);
            drinksLayout.Children.Add(coffee);
            giftsLayout.Children.Add(drinksLayout);

            // -- HeartAndKisses Pic --
            giftsLayout.Children.Add(CreatePriceHeader("€1.99"));

            heart = CreateGiftImage("BrataTec.Images.Heart.png", "1.99_1n", 43, 45, new Thickness(15, 0, 15, 0), heart_Tapped);
            kiss = CreateGiftImage("BrataTec.Images.Kiss.png", "1.99_2n", 56, 31, new Thickness(15, 0, 15, 0), kiss_Tapped);
            rose = CreateGiftImage("BrataTec.Images.RoseFlower.png", "1.99_3n", 35, 69, new Thickness(10, 0, 15, 0), rose_Tapped);
            chocolate = CreateGiftImage("BrataTec.Images.Chocolate.png", "1.99_4n", 47, 42, new Thickness(15, 0, 15, 0), chocolate_Tapped);

            var sweetsLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            sweetsLayout.Children.Add(heart);
            sweetsLayout.Children.Add(kiss);
            sweetsLayout.Children.Add(rose);
            sweetsLayout.Children.Add(chocolate);
            giftsLayout.Children.Add(sweetsLayout);

            // -- IconsCradit 3Squer --
            giftsLayout.Children.Add(CreatePriceHeader("€3.99"));

            ring = CreateGiftImage("BrataTec.Images.Ring.png", "3.99_1n", 67, 75, new Thickness(-5, 10, 10, 0), ring_Tapped);
            crown = CreateGiftImage("BrataTec.Images.Crown.png", "3.99_2n", 85, 61, new Thickness(25, 0, 15, 0), crown_Tapped);
            jewelry = CreateGiftImage("BrataTec.Images.Jewelry.png", "3.99_3n", 89, 79, new Thickness(0, -10, -15, 0), jewelry_Tapped);

            var jewelsLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            jewelsLayout.Children.Add(ring);
            jewelsLayout.Children.Add(crown);
            jewelsLayout.Children.Add(jewelry);
            giftsLayout.Children.Add(jewelsLayout);

            giftsLayout.Children.Add(new Label
            {
                Text = "Send Credits",
                FontSize = 16,
                Margin = new Thickness(0, 20, 0, 10),
                TextColor = Color.FromHex("#333333"),
                HorizontalTextAlignment = TextAlignment.Center
            });

            send10 = AddCreditRow(giftsLayout, "BrataTec.Images.orangepresent.png", "10,000 CREDITS", "10.000", 21, Sends10_Clicked);
            send50 = AddCreditRow(giftsLayout, "BrataTec.Images.skybluepresent.png", "50,000 CREDITS", "50.000", 21, Send50_Clicked);
            send100 = AddCreditRow(giftsLayout, "BrataTec.Images.lightgreenpresent.png", "100,000 CREDITS", "100.000n", 20, Sends100_Clicked);
            send300 = AddCreditRow(giftsLayout, "BrataTec.Images.yellowpresent.png", "300,000 CREDITS", "300.000", 20, Send300_Clicked);
            send700 = AddCreditRow(giftsLayout, "BrataTec.Images.petrolpresent.png", "700,000 CREDITS", "700.000", 20, Send700_Clicked);
            send1000 = AddCreditRow(giftsLayout, "BrataTec.Images.perpulepresent.png", "1,000,000 CREDITS", "1.000.000", 20, Send1000_Clicked);
            send3000 = AddCreditRow(giftsLayout, "BrataTec.Images.greenpresent.png", "3,000,000 CREDITS", "3.000.000", 20, Send3000_Clicked);
            send10000 = AddCreditRow(giftsLayout, "BrataTec.Images.redpresent.png", "10,000,000 CREDITS", "10.000.000", 20, Send10000_Clicked);

            var scrollContent = new StackLayout();
            scrollContent.Children.Add(giftsLayout);

            var scrollView = new ScrollView
            {
                Content = scrollContent
            };

            specialoffer = new AnimatedButton
            {
                Margin = new Thickness(20, 10, 20, 10),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            specialoffer.Clicked += specialoffer_Clicked;
            specialoffer.Source = FromResource("BrataTec.Images.specialoffer.png");

            var pageLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            pageLayout.Children.Add(scrollView);
            pageLayout.Children.Add(specialoffer);

            Content = pageLayout;
        }

        /// <summary>
        /// Turns an embedded resource path into an ImageSource by way of ImageResourceExtension,
        /// using a fresh ServiceProvider on each call. The cast is direct, so a result that is not
        /// an ImageSource throws InvalidCastException instead of yielding null.
        /// </summary>
        private static ImageSource FromResource(string resourcePath)
        {
            ImageResourceExtension extension = new ImageResourceExtension();
            extension.Source = resourcePath;
            return (ImageSource)extension.ProvideValue(new ServiceProvider());
        }

        /// <summary>
        /// Returns a thin grey 120 by 2 rule, which appears on both sides of each price label. Zero
        /// padding and no shadow leave only the background colour at the requested size.
        /// </summary>
        private static Frame CreateDivider()
        {
            return new Frame
            {
                Padding = new Thickness(0),
                HasShadow = false,
                HeightRequest = 2,
                WidthRequest = 120,
                BackgroundColor = Color.FromHex("#CACACA"),
                VerticalOptions = LayoutOptions.Center
            };
        }

        /// <summary>
        /// Lays out a divider, the price text and a second divider in a horizontal row. The price
        /// string is shown exactly as passed, currency sign included. Each call creates new
        /// dividers, so no view instance is shared between two headers.
        /// </summary>
        private static StackLayout CreatePriceHeader(string price)
        {
            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };
            header.Children.Add(CreateDivider());
            header.Children.Add(new Label
            {
                Text = price,
                TextColor = Color.FromHex("#333333"),
                FontSize = 18
            });
            header.Children.Add(CreateDivider());
            return header;
        }

        /// <summary>
        /// Creates one tappable gift image. The width and height are requested sizes, and the
        /// margin places the image within its horizontal row; the calls above pass negative sides
        /// too, such as -10 on the left for the first image. The classId is stored unchanged.
        /// </summary>
        private static AnimatedImage CreateGiftImage(string resourcePath, string classId, double width, double height, Thickness margin, EventHandler tapped)
        {
            var image = new AnimatedImage
            {
                Source = FromResource(resourcePath),
                HeightRequest = height,
                ClassId = classId,
                Margin = margin,
                BackgroundColor = Color.Transparent,
                WidthRequest = width
            };

            // Each image gets its own recognizer carrying the handler passed in, so a tap is
            // routed only to the handler given for that image.
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += tapped;
            image.GestureRecognizers.Add(tapGesture);

            return image;
        }

        /// <summary>
        /// Builds one credit row, adds it to parent as a side effect and returns only the SEND
        /// button, so the caller can keep it in a field. The row is a fixed 335 by 90 grey card
        /// holding a framed 50 by 50 present image, the bold credits text and the button.
        /// buttonTopMargin is the only per-row spacing value: the calls pass 21 for the first two
        /// rows and 20 for the rest.
        /// </summary>
        private static Button AddCreditRow(StackLayout parent, string resourcePath, string creditsText, string classId, double buttonTopMargin, EventHandler clicked)
        {
            var presentImage = new CachedImage
            {
                WidthRequest = 50,
                HeightRequest = 50,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Source = FromResource(resourcePath)
            };

            var presentFrame = new Frame
            {
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 50,
                HeightRequest = 50,
                CornerRadius = 15,
                HasShadow = false,
                Padding = new Thickness(0),
                Margin = new Thickness(20, 8, 0, 8),
                BackgroundColor = Color.Transparent,
                Content = presentImage
            };

            var textLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical
            };
            textLayout.Children.Add(new Label
            {
                TextColor = Color.FromHex("#333333"),
                Text = creditsText,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14
            });

            // EndAndExpand pushes the button to the right end of the row, after the image and
            // text. Its classId is stored exactly as passed.
            var sendButton = new Button
            {
                Margin = new Thickness(0, buttonTopMargin, 20, 20),
                VerticalOptions = LayoutOptions.Center,
                Text = "SEND",
                FontAttributes = FontAttributes.Bold,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                ClassId = classId,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#EB5757"),
                WidthRequest = 71,
                HeightRequest = 28,
                CornerRadius = 14
            };
            sendButton.Clicked += clicked;

            var rowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            rowLayout.Children.Add(presentFrame);
            rowLayout.Children.Add(textLayout);
            rowLayout.Children.Add(sendButton);

            // Rows stack in call order because each call appends its card to the end of
            // parent.Children.
            parent.Children.Add(new Frame
            {
                HeightRequest = 90,
                WidthRequest = 335,
                Padding = new Thickness(0),
                CornerRadius = 10,
                HasShadow = false,
                BackgroundColor = Color.FromHex("#F3F4F4"),
                VerticalOptions = LayoutOptions.Center,
                Content = rowLayout
            });

            return sendButton;
        }
    }
}
