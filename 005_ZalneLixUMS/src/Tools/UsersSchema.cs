/*
 * Defines the field-mapping shapes for users, roles and user-role data, each one pairing a target
 * field with a source field. Every constructor starts its Items or UserRoles list empty, so
 * callers can add entries without null checks.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace ZalneLix.UMS.Tools
{
   public class UsersSchema : BaseSchema
   {
      public UsersSchema()
      {
         Items = new List<FieldItem>();
      }
   }

   public class RolesSchema : BaseSchema
   {
      public RolesSchema()
      {
         Items = new List<FieldItem>();
      }
   }

   public class UsersRolesSchema
   {
      public UsersRolesSchema()
      {
         UserRoles = new List<UsersRolesSchemaItems>();  
      }

      public List<UsersRolesSchemaItems> UserRoles { get; set; }
   }

   public class UsersRolesSchemaItems : BaseSchema
   {
      public UsersRolesSchemaItems()
      {
         Items = new List<FieldItem>();   
      }
   }

   public class FieldItem
   {
      [XmlElement("TargetField")]
      public string TargetField { get; set; }

      [XmlElement("SourceField")]
      public string SourceField { get; set; }
   }
}
