/// <summary>
/// 截图快捷键锁：为 true 时不能开始新的截图。启动时锁住，版本检查或开机引导结束后放开，每次截图结束时放开。
/// </summary>
public class InterceptKeys
{
    public static bool GetQuickKeyDown = true;
}
