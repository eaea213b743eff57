namespace common
{
/// <summary>
/// Progress flags and shipping text for one orderid, all initially false or "".
/// </summary>
public class BuBean
{
public string orderid="";
public bool BuyAppBued=false;
public bool AppBuToSellered=false;
public bool SndBued=false;
public string BuPostCmp="";
public string BuPostNo="";
public string BuRemark="";
}
}
