namespace common
{
    /// <summary>
    /// Name and description of an Alimama targeted campaign (定向计划).
    /// </summary>
    public class AlimamaPlanDetail
    {
        public string campaignName = "";
        public string campaignComments = "";
    }
}
