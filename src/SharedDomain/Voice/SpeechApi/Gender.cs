/*
 * Voice gender choice for speech output: female or male.
 */
namespace Infrastructure.Core.SharedDomain.Voice.SpeechApi
{
    public enum Gender
    {
        Female, Male
    }
}
