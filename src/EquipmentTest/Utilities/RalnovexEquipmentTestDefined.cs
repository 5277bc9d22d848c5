/*
 * Enumerations for equipment tests: outcome kinds, the three levels of a test tree's nodes, and
 * the attribute slots each test sub-item carries.
 */
namespace EquipmentTest.Utilities
{
    public enum PassType
    {
        Pass,
        Complete,
        TimoutPass,
        TimeoutFail,
        None,
        Rst,
        Fail,
        Calc,
        NoCommand
    }

    //节点类型    
    public enum NodeType
    {
        DeviceName = 0,
        TestItem = 1,
        SubTestItem = 2
    }


    //子项属性类型
    public enum SubItemAttrType
    {
        PassType = 0,
        Time = 1,
        Commnad = 2,
        WithCmdVal = 3,
        PrePro = 4,
        PostPro = 5
    }

}
