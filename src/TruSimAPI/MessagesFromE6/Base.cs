/*
 * Models inbound E6 messages for the two-pass parse. Base and Warning read Type and SubType
 * loosely, while BaseSimCommand and BaseACK fix Type to one value and assert that any incoming
 * Type matches it.
 */
using System;

namespace PRIBEVIO.E6.TruSimAPI.MessagesFromE6
{
    class Base
    {
        public string SubType { get; set; }

        public BaseTypes Type { get; set; }
    }

    class Warning : Base
    {
        public string Details { get; set; }
    }

    class BaseSimCommand
    {
        public SimCommands SubType { get; set; }

        public BaseTypes Type { get => BaseTypes.SimCommand; set => AssertRT.AreEqual(BaseTypes.SimCommand, value); }
    }

    class BaseACK
    {
        public ACKCommands SubType { get; set; }

        public string Details
        {
            get => details;
            set
            {
                var x = value.SafeTrim();

                x.ToUpper();

                details = x;
            }
        }

        /// <summary>
        /// This default stays in place when the JSON has no Details field.
        /// </summary>
        string details = "Success.";

        public BaseTypes Type { get => BaseTypes.ACK; set => AssertRT.AreEqual(BaseTypes.ACK, value); }
    }
}
