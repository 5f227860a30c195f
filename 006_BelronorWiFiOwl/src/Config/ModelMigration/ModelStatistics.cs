/*
 * Reads row counts for one model straight from the database when constructed: instances and
 * referents whose class belongs to the model, plus measurement rows summed over every
 * primitive-type table. It then finds the model's ModelInfo among the "Wi-Fi" models. The object
 * is a snapshot, and ToString only formats the stored counts.
 */
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Utils;
namespace Belronor.WiFiOwl.Config.ModelMigration{
    /// <summary>
    /// класс, который хранит статистику по модели: количество 
    /// экземпляров, измерений, ссылок...
    /// Конструктор на вход принимает объект типа Database и id модели
    /// Статистика реализуется в виде отдельных свойств
    /// </summary>
    internal class ModelStatistics {
        ModelInfo ModelInfo=null;
        private int InstCount=0, RefCount, MeasCount=0;
        public ModelStatistics(Database db, int modelId){
            InstCount = db.executeInt(@"SELECT count(*) FROM [drwifi_instance]
                where classId IN (select id from drwifi_class where modelId=@0)", modelId);
            RefCount = db.executeInt(@"SELECT count(*) FROM [drwifi_referent]
                where classId IN (select id from drwifi_class where modelId=@0)", modelId);
            MeasCount = 0;
            // Each primitive type has its own value table drwifi_<type>, so "int" gives
            // drwifi_int, and measurements take one count query per entry of PrimitiveTypes.
            foreach(string t in Utils.Model.PrimitiveTypes){
                MeasCount += db.executeInt(string.Format(@"SELECT count(*) FROM [drwifi_{0}]
                    where attributeId IN (select id from drwifi_attribute where
                    ownerClassId in (select id from drwifi_class where modelId=@0))", t), 
                    modelId);
            }
            // If no listed model has this id, ModelInfo stays null and ToString prints an empty
            // model name.
            foreach(ModelInfo mi in db.enumModels("Wi-Fi"))
                if(mi.Id==modelId) { ModelInfo = mi; break; }
        }
        public override string ToString() {
            return string.Format("Model = {0}\n\tinstances = {1}\n\treferences = {2}\n\tmeasurements={3}\n",  
                ModelInfo, InstCount, RefCount, MeasCount);
        }
    }//class
}//namespace
