/*
 * Audio output choices: raw or RIFF container, either 8 kHz mu-law or 16 kHz PCM, all mono.
 */
namespace Infrastructure.Core.SharedDomain.Voice.SpeechApi
{
    public enum AudioOutputFormat
    {
        Raw8Khz8BitMonoMULaw,
        Raw16Khz16BitMonoPcm, 
        Riff8Khz8BitMonoMULaw, 
        Riff16Khz16BitMonoPcm,
    }
}
