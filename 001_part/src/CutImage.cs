/// <summary>
/// 截取的图片区域。
/// </summary>
public class CutImage
{
}
