namespace common
{
/// <summary>
/// Progress flags and shipping text for one orderid. Flags start false, and text starts as "".
/// </summary>
public class TuiBean
{
    public string orderid="";
    public bool BuyerApp=false;
    public bool SellerAgree=false;
    public bool AgreeToBuyer=false;
    public bool TuiPosted=false;
    public bool SellerPost=false;
    public bool SellerRefund=false;
    public bool RefundToBuyer=false;
    public string TuiAddr="";
    public string TuiPost="";
    public string TuiPostNo="";
    public string TuiRemark="";
    
}
}
