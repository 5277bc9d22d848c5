/*
 * A tree node that also carries the description text saved with a test item.
 */
using System.Windows.Forms;
namespace EquipmentTest.Utilities
{
    /// <summary>
    /// 对TreeNode的扩展
    /// </summary>
    public class ItemNode:TreeNode 
    {
        public string NodeDescription { get; set; }
        public ItemNode(string text):base(text)
        {

        }
    }
}
