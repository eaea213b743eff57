namespace common
{
/// <summary>
/// Progress flags and shipping text for one orderid. Flags start false, and text starts as "".
/// </summary>
public class HuanBean
{
public string orderid="";
public bool BuyerAppHuaned=false;
public bool SellerSndAddred=false;
public bool BuyerHuanPosted=false;
public bool HuanPosted=false;
public string HuanAddr="";
public string HuanPostCmp="";
public string HuanPostNo="";

public string HuanBuPostCmp="";
public string HuanBuPostNo="";

public string BoxHuanRemark="";
}
}
