namespace InventoryStockCount
{
    /// <summary>
    /// Code and name of a staff.
    /// </summary>
    public class Staffs
    {
        public string StaffCode { get; set; }
        public string StaffFirstName { get; set; }
        public string StaffLastName { get; set; }
    }
}
