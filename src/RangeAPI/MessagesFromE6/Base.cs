/*
 * Shapes read from E6 messages; Base supplies only Type for the first dispatch step. The three
 * reply classes store nothing from their success fields. Their setters assert on the incoming
 * value: Result equal to SUCCESS after trimming and upper-casing, Success true, ErrorMessage
 * blank. Their getters return fixed values, so reading them never shows what E6 sent.
 */
namespace PRIBEVIO.E6.RangeAPI.MessagesFromE6
{
    class Base
    {
        public BaseTypes Type { get; set; }
    }

    class RequestResponse : Base
    {
        public string Result {
            set
            {
                AssertRT.AreEqual("SUCCESS", value.SafeTrim().ToUpper());
            }
            get
            {
                return "Success";
            }
        }
    }

    class FunctionResponse : Base
    {
        public string Result { 
            set
            {
                AssertRT.AreEqual("SUCCESS", value.SafeTrim().ToUpper());
            }
            get
            {
                return "Success";
            }
        }
    }

    class FunctionReturn : Base
    {
        public bool Success
        {
            set
            {
                AssertRT.IsTrue(value);
            }
            get
            {
                return true;
            }
        }

        public string ErrorMessage
        {
            set
            {
                AssertRT.IsNullOrWhiteSpace(value);
            }
            get
            {
                return "";
            }
        }

        public ReturnTypes Name { get; set; }
    }
}
