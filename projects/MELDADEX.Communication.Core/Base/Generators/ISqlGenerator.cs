using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Data;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;

namespace MELDADEX.Communication.Core.Base.Generators
{
    /// <summary>
    /// + Objectif : Fournit les fonctions de base pour générer les commandes sql du BO, ainsi que les règles de base pour la validation des objets
    /// </summary>
    public interface ISqlGenerator
        : IDisposable
    {
        #region Generate

        /// <summary>
        /// + Description : Génère une liste de commande sql à partir d'un objet métier
        /// </summary>
        /// <param name="businessObject">L'objet métier</param>
        /// <returns>La liste de commande sql</returns>
        List<SqlCommand> GenerateCommand(BusinessObject businessObject);

        List<MELDADEXBoCommand> GenerateBoCommand(BusinessObject businessObject);
        #endregion

        #region Validate

        /// <summary>
        /// + Description : Réalise la validation d’un job en se basant sur la définition du maître donnée
        /// </summary>
        /// <param name="job">Le job à valider</param>
        /// <returns>Vrai si aucune critère de validation n'a été bafoué, Faux dans le cas contraire</returns>
        bool Validate(Job job);
        /// <summary>
        /// + Description : Réalise la validation d’un champ en se basant sur la définition du maître donnée
        /// </summary>
        /// <param name="field">Le champ à valider</param>
        /// <returns>Vrai si aucune critère de validation n'a été bafoué, Faux dans le cas contraire</returns>
        bool Validate(Field field);
		/// <summary>
        /// + Description : Réalise la validation d’un champ foreign en se basant sur la définition du maître donnée
        /// </summary>
        /// <param name="foreignField">Le champ type foreign à valider</param>
        /// <returns>Vrai si aucune critère de validation n'a été bafoué, Faux dans le cas contraire</returns>
        bool Validate(ForeignField foreignField);

        #endregion
    }
}
