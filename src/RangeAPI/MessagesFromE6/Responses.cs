/*
 * Payload for the add-user response. It carries an error message and a user_id at top level, and a
 * Data object with a note and two indexes, profileIndex and rosterIndex. Its lowercase names stay
 * as written.
 */
#pragma warning disable 649

namespace PRIBEVIO.E6.RangeAPI.MessagesFromE6
{
    internal static class Responses
    {
        public class AddUser : BaseResponse
        {
            public string ErrorMessage { get; set; }
            public string user_id { get; set; }

            public Details Data { get; set; }

            public class Details
            {
                public string Note { get; set; }
                public int profileIndex { get; set; }
                public int rosterIndex { get; set; }
            }
        }
    }
}
