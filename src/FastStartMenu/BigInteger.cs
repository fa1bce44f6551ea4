using Numeric = System.Numerics.BigInteger;

namespace FastStartMenu
{
    /// <summary>
    /// Arbitrary-size integer used to decode activation codes
    /// </summary>
    class BigInteger
    {
        private const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";
        private Numeric _value;

        private BigInteger(Numeric value)
        {
            _value = value;
        }

        /// <summary>
        /// Copy another number
        /// </summary>
        /// <param name="value">Number to copy</param>
        public BigInteger(BigInteger value)
        {
            _value = value._value;
        }

        /// <summary>
        /// Read a number written in the given radix
        /// </summary>
        /// <param name="value">Digits of the number</param>
        /// <param name="radix">Radix of the digits</param>
        public BigInteger(string value, int radix)
        {
            // Digits are read most significant first, each step multiplying the total by radix:
            // "1z" in radix 36 gives 1 * 36 + 35 = 71. Lower-casing makes "1Z" read the same, and
            // an empty string leaves zero.
            foreach (char digit in value.ToLowerInvariant())
                _value = _value * radix + Digits.IndexOf(digit);
        }

        public static implicit operator BigInteger(int value)
        {
            return new BigInteger(new Numeric(value));
        }

        public static BigInteger operator *(BigInteger left, BigInteger right)
        {
            return new BigInteger(left._value * right._value);
        }

        public static BigInteger operator +(BigInteger left, BigInteger right)
        {
            return new BigInteger(left._value + right._value);
        }

        /// <summary>
        /// This number to the power exponent, modulo modulus
        /// </summary>
        /// <param name="exponent">Exponent</param>
        /// <param name="modulus">Modulus</param>
        /// <returns>Result, never negative</returns>
        public BigInteger modPow(BigInteger exponent, BigInteger modulus)
        {
            Numeric result = Numeric.ModPow(_value, exponent._value, modulus._value);
            // Numeric.ModPow takes the sign of the base, so a negative base can give a negative
            // remainder; adding the modulus once brings it into 0..modulus-1.
            return new BigInteger(result.Sign < 0 ? result + modulus._value : result);
        }

        /// <summary>
        /// Magnitude of the number, most significant byte first
        /// </summary>
        /// <returns>Bytes without leading zero bytes</returns>
        public byte[] getBytes()
        {
            // ToByteArray is little-endian two's complement and may append a 0x00 sign byte, e.g.
            // 128 gives {0x80, 0x00}. Trailing zeros are trimmed and the order reversed, giving
            // {0x80}. Zero keeps a single byte.
            byte[] bytes = Numeric.Abs(_value).ToByteArray();
            int length = bytes.Length;
            while (length > 1 && bytes[length - 1] == 0)
                length--;
            byte[] result = new byte[length];
            for (int pos = 0; pos < length; pos++)
                result[pos] = bytes[length - 1 - pos];
            return result;
        }
    }
}
