namespace 鹊桥采集
{
    public partial class AliBridgeSmpForm
    {
        /// <summary>
        /// Reply of the item-data site's keyword search (uploadItemImg).
        /// </summary>
        public class HaoDanKuObj
        {
            public HaoDanKuItem data;

            public class HaoDanKuItem
            {
                public string itempic_copy = "";
            }
        }
    }
}
