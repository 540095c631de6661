/*
 * A single chat message. Its OwnerId decides which cell it gets in ChatTemplateSelector, and
 * GetTime formats the Created string through RoutineManager.EventTimeString.
 */
namespace BrataTec.Models
{
    using BrataTec.Helpers;
    public class Message
    {
        public string Text;

        public string OwnerName;

        public string OwnerId;

        public string Created;

        public string GetText
        {
            get
            {
                return Text;
            }
                       
        }
        public string GetTime
        {
            get
            {
                return Helpers.RoutineManager.EventTimeString(Created);
            }
        }
    }
}
