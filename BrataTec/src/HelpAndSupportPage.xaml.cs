/*
 * Shows a fixed help and support document inside a WebView and keeps that document on screen. The
 * constructor builds the document as an HTML string, loads it into the page's named WebView, and
 * then hooks the WebView's Navigating event. Every navigation the WebView tries is cancelled.
 * Addresses starting with "http" are handed to the device's external browser. After each attempt,
 * DelayedGoBack waits briefly and calls GoBack. All of this runs only when the XAML-defined
 * WebView field is non-null, and DelayedGoBack relies on that same field.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace BrataTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpAndSupportPage : ContentPage
    {
        /// <summary>
        /// Builds the page's whole state in one pass: it loads the XAML, picks the HTML content,
        /// loads it, and wires up link handling. No other method sets the WebView content, so text
        /// changes belong in the string below.
        /// </summary>
        public HelpAndSupportPage()
        {
            // Must run first because it creates the XAML elements and assigns the
            // HelpAndSupportWebView field. Every later step reads that field, and it stays null if
            // the XAML declares no element with that name.
            InitializeComponent();


            // An HtmlWebViewSource renders an in-memory HTML string instead of fetching a URL. Its
            // BaseUrl is never set here, and the document below loads no images, scripts or
            // stylesheets, so it has nothing relative to resolve.
            var htmlSource = new HtmlWebViewSource();
            htmlSource.Html = string.Format("<html><body style='background: #FF0000;'><img src='{0}' style='width:100%;height:100%;'/></body></html>", "https://media.giphy.com/media/UGifMFmx0gERG/giphy.gif");
            // This assignment decides what the page shows. It is a verbatim string, so each
            // doubled quote ("") becomes one literal quote in the HTML, and line breaks inside
            // paragraphs render as ordinary spaces. Paragraphs holding only &nbsp; are the blank
            // lines between sections, and a literal ampersand must be written as &amp;. The
            // embedded CSS gives every MsoNormal paragraph a 1cm margin and 12pt size, and each
            // span switches the font to Arial. The @page rule affects only printing, not on-screen
            // display.
            htmlSource.Html = @"<html><head>
<meta http-equiv=Content-Type content=""text/html; charset=macintosh"">
<meta name=Generator content=""Microsoft Word 15 (filtered)"">
<style>
<!--
p.MsoNormal, li.MsoNormal, div.MsoNormal
    {margin:1cm;
    margin-bottom:.0001pt;
    font-size:12.0pt;
    font-family:Calibri;}
.MsoChpDefault
    {font-family:Calibri;}
@page WordSection1
    {size:595.0pt 842.0pt;
    margin:72.0pt 72.0pt 72.0pt 72.0pt;}
div.WordSection1
    {page:WordSection1;}
-->
</style>

</head>

<body bgcolor=white lang=EN-GB>

<div class=WordSection1>

<p class=MsoNormal><span style='font-family:Arial'>HELP AND SUPPORT</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>VOTEMEE</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>About:</span></p>

<p class=MsoNormal><span style='font-family:Arial'>People must vote each others
photos, basis the 2 criteria available in this application, FACE and BODY.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>When you download the app
you can sign up via Email, Facebook or you can join as guest.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>If you choose to play as
guest, you cannot vote or receive votes from others and a notification will
appear for you to create an account. Once your account is created and you sign
in, you are asked to choose a category you want to play. We have 2 categories.
FACE and BODY.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>When you choose FACE you are
asked to add a photo of yourself to play with the below notice:</span></p>

<p class=MsoNormal><span style='font-family:Arial'>Your photos must only picture
yourself, identify you easily and show your face clearly. Please respect our
rules. Note that all photos are moderated.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>To unlock BODY Category you
must earn 100,000 credits or Buy credits.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>When you unlock BODY you are
asked to add a photo of your body to play with the below notice:</span></p>

<p class=MsoNormal><span style='font-family:Arial'>You will need to stand in
front of a full-length mirror to capture your body from head to toe. Nude
photos are forbidden. Please respect our rules. Note that all photos are
moderated.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>You must fill in your
profile details. Age and Gender.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>You can add photos from
Facebook, Photo Library or you can Take a Selfie. </span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>When the game starts you
automatically receive 1,000 credits.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>Photos of others start
appearing on your screen. By voting 50 people per day, you will receive 10,000
credits.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>While voting for a person,
you have the option to chat or send gift.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>To chat with someone, you
have to spend 10,000 credits. If you do not have the credits you have the
option to buy credits. You have also the option to send gifts: Stickers or
credits. The stickers you have to buy them. To send credits as a gift, the
minimum is 10,000 credits. If you do not have the credits you can buy credits.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>If someone receives a
sticker or credits from you, he/she has the option to chat with you for free.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>If you receive a sticker or
credits from someone, you have the option to chat with him or her for free.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>For both FACE and BODY
categories the logic of the voting is the same.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>PERFECT: 50
credits&nbsp;&nbsp; VERY GOOD: 20 credits&nbsp;&nbsp; GOOD: 10
credits&nbsp;&nbsp; AVERAGE: 0 credits</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>You earn both CREDITS &amp; POINTS
by people that vote you.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>When you vote a user, the
other user earns credits and points but not from your credits-points.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>THE SYSTEM GIVES THE CREDITS
AND POINTS:</span></p>

<p class=MsoNormal><span style='font-family:Arial'>You can spend your credits
for chat, see who voted you Perfect, send credits as a gift and to open Body category.
You can also buy credits if you need.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>POINTS:</span></p>

<p class=MsoNormal><span style='font-family:Arial'>Your points cannot be spent.
You cannot buy points either. They just take you to next level, and appear on
you profile. Each level you pass you earn 10,000 credits.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>Users profiles will indicate
both credits and points. Only the user can see the number of credits available.
The points appear in the voting screen of each user and everybody can see them.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>TOP TEN will work with
frequency of points. Users who receive the most Perfect votes.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>If you vote for a person PERFECT
and also that person votes PERFECT for you, you have the option to chat for
free.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>In your profile you can see
WHO VOTED YOU. To see people that voted you Average, Good and Very Good it is
free.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>To see people that voted you
Perfect you need 1,000 credits for each person.&nbsp; Of course you will have
the option to buy credits. </span></p>

<p class=MsoNormal><span style='font-family:Arial'>You have the option to send
gifts: Stickers or credits. The stickers you have to buy them. To send credits
as a gift, the minimum is 10,000 credits. If you do not have the credits you
can buy credits.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>If someone receives a gift
or credits from you, he/she have the option to chat with you for free.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>If you receive gift or
credits from someone, you have the option to chat with him or her for free.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>When the game starts you
vote for opposite gender. You can skip a person if you want. Swipe left. </span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>When the game starts you get
votes from opposite gender.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>You can skip ten persons per
day. Swipe left</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>In settings you can change
the filters.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>Filter:</span></p>

<p class=MsoNormal><span style='font-family:Arial'>I want to vote for: Men - &nbsp;Woman
- Both</span></p>

<p class=MsoNormal><span style='font-family:Arial'>I want to be voted from: Men
- Woman - Both</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>You can tab the button to
see the Top Ten of men or women dependence of your taste and the category you
play.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>You will have the option to
send gifts and chat with these Top Ten users.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>You can share the app on
Facebook and earn 50,000 credit.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>You can buy credits from
Shop:</span></p>

<p class=MsoNormal><span style='font-family:Arial'>1,000 CREDITS 0,99 Euro</span></p>

<p class=MsoNormal><span style='font-family:Arial'>10,000 CREDITS 1,99 Euro</span></p>

<p class=MsoNormal><span style='font-family:Arial'>50,000 CREDITS 3,99 Euro</span></p>

<p class=MsoNormal><span style='font-family:Arial'>100,000 CREDITS 7,99 Euro</span></p>

<p class=MsoNormal><span style='font-family:Arial'>300,000CREDITS 14,99 Euro</span></p>

<p class=MsoNormal><span style='font-family:Arial'>700,000 CREDITS 18,99 Euro</span></p>

<p class=MsoNormal><span style='font-family:Arial'>1,000,000 CREDITS 24,99 Euro</span></p>

<p class=MsoNormal><span style='font-family:Arial'>3,000,000 CREDITS 36,99 Euro</span></p>

<p class=MsoNormal><span style='font-family:Arial'>10,000,000 CREDITS 89,99
Euro</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>You can boost your profile
for better results:</span></p>

<p class=MsoNormal><span style='font-family:Arial'>15 Showings per Month 3,49
Euro</span></p>

<p class=MsoNormal><span style='font-family:Arial'>50 Showings per Month 7,99
Euro</span></p>

<p class=MsoNormal><span style='font-family:Arial'>100 Showings per Month 14,99
Euro</span></p>

<p class=MsoNormal><span style='font-family:Arial'>100 Showings for 3 Months
29,99 Euro</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>With the above option you
can get more visits and seen by more people and you have more chances to appear
in Top Ten.</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>For more information,
contact our support team</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

<p class=MsoNormal><span style='font-family:Arial'>info@helpdesk.example</span></p>

<p class=MsoNormal><span style='font-family:Arial'>&nbsp;</span></p>

</div>

</body>

</html>

";



            // Guards against a null field in case the XAML has no element with this name. In that
            // case the page shows nothing, and no navigation handler is attached either.
            if (HelpAndSupportWebView != null)
            {
                // Setting Source starts the WebView loading the HTML string. The handler below is
                // attached after this line, inside a separate guard on the same condition.
                HelpAndSupportWebView.Source = htmlSource;


            }

            // Attaching the handler only inside this guard is what lets DelayedGoBack use
            // HelpAndSupportWebView without its own null check. That method is reached only from
            // this handler, which exists only when the field is non-null.
            if (HelpAndSupportWebView != null)
            {
                // The lambda runs on every navigation the WebView reports. Setting e.Cancel first
                // means the WebView itself never leaves the document, whatever the address. The
                // rest of the handler only decides whether the address also opens outside the app.
                HelpAndSupportWebView.Navigating += (s, e) =>
                {
                    e.Cancel = true; // stop the current request to load another page
                    if (e.Url.StartsWith("http", StringComparison.Ordinal))
                    {
                        try
                        {
                            // Device.OpenUri asks the platform to open the address in an external
                            // app such as the browser. The Uri constructor throws on a malformed
                            // string, for example "http//x" without the colon. Any exception from
                            // either call is caught and ignored, so the handler still goes on to
                            // call DelayedGoBack.
                            Device.OpenUri(new Uri(e.Url));
                        }
                        catch (Exception)
                        {

                        }
                    }

                    // go back to the previous browsing page
                    DelayedGoBack();
                };
            }
        }

        /// <summary>
        /// Called from the event handler without await, so the handler returns at once and GoBack
        /// runs about 200 ms later. It runs on the awaiting context, which for an event raised on
        /// the UI thread is normally that thread. The returned Task is dropped, so no caller
        /// observes an exception from GoBack.
        /// </summary>
        public async Task DelayedGoBack()
        {
            // The pause lets the cancelled navigation settle before stepping back. Calling GoBack
            // immediately inside the event would act on the WebView while it is still handling the
            // request that was just cancelled.
            await Task.Delay(200);
            // Steps the WebView back one entry in its history. If there is no earlier entry, the
            // document stays as it is.
            HelpAndSupportWebView.GoBack();
        }
    }
}
