/*
 * Function messages sent to E6, nested here as classes. Because Name is taken from the class name,
 * each class name becomes the Name value sent, so renaming a class changes the message. Classes
 * without properties send only Name and Type.
 */
namespace PRIBEVIO.E6.RangeAPI.MessagesToE6
{
    class Functions
    {
        public class LockSimulator : BaseFunction
        {
        }

        public class ShutdownSimulator : BaseFunction
        {
        }

        public class GetRoster : BaseFunction
        {
        }

        public class GetAvailablePlayers : BaseFunction
        {
        }

        public class DeletePlayer : BaseFunction
        {
            public string PlayerID { get; set; }
        }

        public class ResetSimulator : BaseFunction
        {
            public bool ClearPlayerRoster { get { return false; } }
        }

        public class LoadCourse : BaseFunction
        {
            public string CourseName { get; set; }
        }

        internal class RemovePlayerFromRoster : BaseFunction
        {
            public string PlayerID { get; set; }
        }
    }
}
