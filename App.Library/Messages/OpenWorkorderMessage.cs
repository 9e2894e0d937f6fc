/*
 * Wraps one WorkOrderReport. The constructor parameter has the same name as the property, so
 * this.Workorder points to the property.
 */
namespace App.Messages {
    public class OpenWorkorderMessage {
        public DataModel.Model.WorkOrderReport Workorder { get; set; }
        public OpenWorkorderMessage(DataModel.Model.WorkOrderReport Workorder)
        {
            this.Workorder = Workorder;
        } 
    }
}
