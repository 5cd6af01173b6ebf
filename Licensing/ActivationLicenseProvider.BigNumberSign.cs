namespace Licensing
{
    internal partial class ActivationLicenseProvider
    {
        internal partial class BigNumber
        {
            /// <summary>
            /// The sign given to the BigNumber(sign, len) constructor; a BigNumber holds no sign of
            /// its own, so every value is read as unsigned.
            /// </summary>
            internal enum Sign
            {
                Negative = -1,
                Zero = 0,
                Positive = 1,
            }
        }
    }
}
