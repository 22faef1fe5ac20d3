/*
 * Contract to validate an input and map a phone number to a network code.
 */
namespace NiisCore.Validation
{
    public interface ICoreValidation
    {
        bool Validate(string input);

        short DetectNetwork(string phoneNumber);
    }
}
