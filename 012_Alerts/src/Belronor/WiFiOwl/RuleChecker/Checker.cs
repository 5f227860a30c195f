namespace Belronor.WiFiOwl.RuleChecker
{
    using Belronor.WiFiOwl.Model;

    /// <summary>
    /// The rule checker under the name 013 (CheckRule) imports it by; the work is done by
    /// Alerts.Checker.
    /// </summary>
    public class Checker : Belronor.WiFiOwl.Alerts.Checker
    {
        public Checker(string expression, string errMsg, ModelProduct model)
            : base(expression, errMsg, model)
        {
        }
    }
}
