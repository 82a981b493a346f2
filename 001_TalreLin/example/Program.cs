/*
 * Runs the scoring engine end to end. It adds responses, a logic value, a flag and a problem, then
 * calculates two scores. It prints the score, flag and problem JSON, then forces a calculation
 * error and prints its code and description.
 */
namespace TalreLin.Example
{
    using System;

    /// <summary>
    /// Scores three responses through the engine, then shows the error for an unknown item.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            TaldaNixCOMClass engine = new TaldaNixCOMClass();
            // Each Add takes one entry type, a list of NAME=expression items, and the item
            // separator as an sbyte.
            engine.Add(engine.GetResponseType(), "Q1=2;Q2=3;Q3=4", (sbyte)';');
            engine.Add(engine.GetLogicType(), "BOTH=Q1*Q2", (sbyte)';');
            engine.Add(engine.GetFlagType(), "HIGH=TOTAL-8", (sbyte)';');
            engine.Add(engine.GetProblemType(), "LOW=12-TOTAL", (sbyte)';');
            // With Q1, Q2 and Q3 at 2, 3 and 4, BOTH is 6 and TOTAL is 9, and WEIGHTED is 6 + 4/2
            // = 8. The flag and problem use TOTAL, a score defined here, so HIGH comes to 1 and
            // LOW to 3.
            engine.Calculate("TOTAL=Q1+Q2+Q3;WEIGHTED=BOTH+Q3/2", (sbyte)';');

            string json;
            engine.GetJSon(engine.JSON_SCORE_TYPE(), out json);
            Console.WriteLine("scores:   " + json);
            engine.GetJSon(engine.JSON_FLAG_TYPE(), out json);
            Console.WriteLine("flags:    " + json);
            engine.GetJSon(engine.JSON_PROB_TYPE(), out json);
            Console.WriteLine("problems: " + json);

            // Q9 was never added as a response, so this calculation leaves a nonzero error code.
            engine.Calculate("BAD=Q1+Q9", (sbyte)';');
            int code = engine.GetErrorCode();
            string text;
            engine.GetErrorDescription(code, out text);
            Console.WriteLine("error " + code + ": " + text);
        }
    }
}
