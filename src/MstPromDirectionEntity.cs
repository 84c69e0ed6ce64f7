/*
 * Master-data row giving a PromDirectionType a name in default, ja, en and id forms.
 */
using System;

[Serializable]
public class MstPromDirectionEntity
{
    public int Id;
    
    public Enums.PromDirectionType Type;
    
    public string Name;
    public string Name_ja;
    public string Name_en;
    public string Name_id;
}
