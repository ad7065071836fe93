/*
 * Runnable dialog view model holding key, challenge and answer strings; ValidateInputs reports
 * each input's validity separately through out flags, and CalculateAnswer takes the key and
 * challenge.
 */
namespace Welmeno.CardManager.ViewModels
{
    public interface IAnswerCalculatorViewModel : IRunnableViewModel, IDialogViewModel
    {
        bool IsValid { get; set; }
        string KeyValue { get; set; }
        string ChallengeValue { get; set; }
        string AnswerValue { get; set; }

        void CalculateAnswer(string keyValue, string challengeValue);
        bool ValidateInputs(string key, string challenge, out bool keyIsValid, out bool challengeIsValid);
    }
}
