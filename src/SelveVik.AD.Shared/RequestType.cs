/*
 * RequestType lists the operations a HubRequest can ask for. The lookups come first, and the
 * changes start at a separate numeric block. Each Display name gives the label shown for that
 * member.
 */
using System.ComponentModel.DataAnnotations;

namespace SelveVik.AD.Shared
{
    public enum RequestType
    {
        [Display(Name = "Get Computer By Name")]
        Get_Computer_By_Name,
        [Display(Name = "Get Computers")]
        Get_Computers,
        [Display(Name = "Get Computers By Name")]
        Get_Computers_By_Names,
        [Display(Name = "Get User By Username")]
        Get_User_By_Username,
        [Display(Name = "Get Users By Username")]
        Get_Users_By_Usernames,
        [Display(Name = "Get Users")]
        Get_Users,
        [Display(Name = "Get Groups")]
        Get_Groups,
        [Display(Name = "Get Organizational Units")]
        Get_Organizational_Units,
        /// <summary>
        /// Lookups take the values 0 to 7. From here the values count up from 51, so
        /// Update_User_Account is 52 and Validate_Domain_Credentials is 57. Inserting or reordering
        /// members changes these numbers, and so changes what any stored or transmitted value
        /// means.
        /// </summary>
        [Display(Name = "Add User")]
        Add_User = 51,
        [Display(Name = "Update User Account")]
        Update_User_Account,
        [Display(Name = "Delete User")]
        Delete_User,
        [Display(Name = "Add User To Groups")]
        Add_User_To_Groups,
        [Display(Name = "Delete User From Groups")]
        Delete_User_From_Groups,
        [Display(Name = "Set Password")]
        Set_Password,
        [Display(Name = "Validate Domain Credentials")]
        Validate_Domain_Credentials
    }
}
