/*
 * Checks the engine's scores, flags and error codes, once through the class and once through the
 * coclass interface.
 */
using TalreLin;
using Xunit;

public class TalreLinTests
{
    [Fact]
    public void ScoresResponsesAndRaisesFlags()
    {
        TaldaNixCOMClass engine = new TaldaNixCOMClass();
        engine.Add(engine.GetResponseType(), "A=2,B=3", (sbyte)',');
        engine.Add(engine.GetLogicType(), "AB=A*B", (sbyte)',');
        engine.Add(engine.GetFlagType(), "BIG=SUM-4,SMALL=1-SUM", (sbyte)',');
        // With A=2 and B=3, AB is 6 and SUM is 5, and MIXED is 6 - 5/5 = 5, so division binds
        // before subtraction.
        engine.Calculate("SUM=A+B,MIXED=AB-SUM/5", (sbyte)',');

        string json;
        engine.GetJSon(engine.JSON_SCORE_TYPE(), out json);
        Assert.Equal("{\"SUM\":5,\"MIXED\":5}", json);
        engine.GetJSon(engine.JSON_FLAG_TYPE(), out json);
        // BIG comes to 1 and is listed, while SMALL comes to -4 and is not.
        Assert.Equal("[\"BIG\"]", json);
        Assert.Equal(0, engine.GetErrorCode());
    }

    [Fact]
    public void ReportsErrorsThroughTheCoclassInterface()
    {
        // The CoClass attribute lets new on the interface create a TaldaNixCOMClass.
        TaldaNixCOM engine = new TaldaNixCOM();
        string text;
        // An item with no value sets an error code that has a description.
        engine.Add(engine.GetResponseType(), "A", (sbyte)';');
        int addError = engine.GetErrorCode();
        engine.GetErrorDescription(addError, out text);
        Assert.NotEqual(0, addError);
        Assert.NotEmpty(text);

        engine.Calculate("X=UNKNOWN+1", (sbyte)';');
        Assert.NotEqual(0, engine.GetErrorCode());
    }
}
