/*
 * The answers that a licence or a licence server can give. EvaluateState turns one of them, with
 * the licence's own fields, into the six state flags; ActivationState keeps the last one as int,
 * -1 before any answer.
 */
namespace Licensing
{
    internal enum LicenseState
    {
        Valid = 0,
        Activated = 1,
        Trial = 2,
        Demo = 3,
        Expired = 4,
        Blocked = 5,
        Refused = 6,
    }
}
