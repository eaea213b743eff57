// Stand-in: the maker's uploader that 保存到服务器 starts from 自动上传数据 after the export (bridgeitem.txt, alibridge.txt); it uploads nothing and exits at once.
namespace Uploader
{
    static class Program
    {
        static int Main(string[] args)
        {
            return 0;
        }
    }
}
