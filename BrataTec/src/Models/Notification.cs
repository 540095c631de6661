/*
 * Two notification models are defined here. Notification is a plain title, type and message
 * record. NotificationObject adds display getters for a list cell: GetImage picks an icon from
 * text found in dataObj, GetPartnerPicture looks up the partner's picture through
 * VotingPageDataManager, and GetBackgroundColor shades the cell by the wasSeen string.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;
using BrataTec.Helpers;


namespace BrataTec.Models
{
    public class Notification
    {
        public string Title;

        public string Type;

        public string Message;

        public object OriginalObject;
    }
    public class NotificationObject
    {
        public string notificationID;

        public string title;

        public string dataObj;

        public string userto;

        public string partnerId;
        public string message;

        public string time;

        public object OriginalObject;
        
        public string wasSeen;
        public string GetTitle
        {
            get
            {
                return title;
            }

        }
        public string GetMessage
        {
            get
            {
                return message;
            }

        }
        public string GetTime
        {
            get
            {
                // Drops the last three characters before formatting, so "1234567890123" becomes
                // "1234567890". A time shorter than three characters, or a null time, throws here.
                return RoutineManager.EventTimeString(time.Substring(0, time.Length - 3));
            }

        }
        public string GetNotificationId
        {
            get
            {
                return notificationID;
            }
        }



        public ImageSource GetImage
        {
            get
            {
                //Matched User or Grand Prize 
                if (dataObj.Contains("PerfectMatch") || "OpenedChat".Equals(dataObj))
                {
                    // GetPartnerPicture is evaluated twice, and each time is a fresh lookup. When
                    // no picture is found, the app icon resource is used instead.
                    if (GetPartnerPicture != null)
                    {
                        return ImageSource.FromUri(new System.Uri(GetPartnerPicture ?? ""));
                    }
                    else
                        return ImageSource.FromResource("BrataTec.Images.Votemee_icon.png");
                }
                else if (dataObj.Contains("Top10"))
                {
                    return ImageSource.FromResource("BrataTec.Images.Votemee_icon.png");
                }
                else if (dataObj.Contains("ChangeLevel"))
                {
                    return ImageSource.FromResource("BrataTec.Images.nstar.png");
                }



                else if (dataObj.Contains("Gift"))
                {
                    return ImageSource.FromResource("BrataTec.Images.giftcon.png");
                }

                // Any dataObj that matches no key falls back to the app icon.
                return ImageSource.FromResource("BrataTec.Images.Votemee_icon.png");
            }


        }
        public string GetPartnerPicture
        {
            get
            {
                var picture = VotingPageDataManager.Instance.PictureOf(partnerId);  
                return picture;
            }
        }
        public Color GetBackgroundColor
        {
            get
            {

                // Only the exact lowercase string "true" counts as seen, and a null wasSeen
                // throws.
                if (wasSeen.Equals("true"))
                {
                    return Constant.ColorNotificationSeen;
                }
                else
                {
                    return Constant.ColorNotificationNotSeen;
                }



            }


        }
    }
}
