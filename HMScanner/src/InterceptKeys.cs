/// <summary>
/// 截图进行中：为 true 时不能开始新的截图，截图结束时放开。
/// </summary>
public class InterceptKeys
{
    public static bool GetQuickKeyDown;
}
