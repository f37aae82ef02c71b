using System.Linq;

namespace PRIBEVIO.E6.Players
{
    /// <summary>
    /// A phone number kept as its digits (and a leading + if given); the default value is Empty.
    /// </summary>
    public readonly struct PhoneNumberE6
    {
        public static readonly PhoneNumberE6 Empty = new PhoneNumberE6("");

        private readonly string number;

        public PhoneNumberE6(string text)
        {
            string trimmed = text.SafeTrim();
            string digits = new string(trimmed.Where(char.IsDigit).ToArray());
            number = trimmed.StartsWith("+") && digits.Length > 0 ? "+" + digits : digits;
        }

        private string Number => number ?? "";

        public static bool operator ==(PhoneNumberE6 a, PhoneNumberE6 b) => a.Number == b.Number;
        public static bool operator !=(PhoneNumberE6 a, PhoneNumberE6 b) => !(a == b);
        public override bool Equals(object obj) => obj is PhoneNumberE6 other && this == other;
        public override int GetHashCode() => Number.GetHashCode();

        public override string ToString() => ToString(true);

        /// <summary>
        /// Formatted, a ten-digit number reads (555) 123-4567; unformatted it is the bare number.
        /// </summary>
        public string ToString(bool formatted)
        {
            if (!formatted || Number.Length != 10) return Number;
            return "(" + Number.Substring(0, 3) + ") " + Number.Substring(3, 3) + "-" + Number.Substring(6);
        }
    }
}
