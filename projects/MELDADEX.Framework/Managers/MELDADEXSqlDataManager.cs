/*
 * Derives a SQL-specific data manager that reads its connection string from the init argument. It
 * hands that string and its logger to every factory registered with it. The non-generic form fixes
 * the argument type to the base SQL init argument.
 */
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Structural;
using System;
using System.Data.SqlClient;
using MELDADEX.Framework.Structural.Data;

namespace MELDADEX.Framework.Managers
{
  public abstract class MELDADEXSqlDataManager : MELDADEXSqlDataManager<MELDADEXSqlDataManagerInitArgument>
  {
    protected MELDADEXSqlDataManager()
    {

    }
  }

  public abstract class MELDADEXSqlDataManager<TArgs>
    : MELDADEXDataManagerBase<TArgs>
    where TArgs : MELDADEXSqlDataManagerInitArgument
  {
    #region Properties

    public String ConnectionString
    {
      get
      {
        return InitArgument.ConnectionString;
      }
    }

    #endregion Properties

    #region Events

    /// <summary>
    /// Registers the given Factory for building sql-classes.
    /// </summary>
    /// <param name="factory"></param>
    protected override void OnRegisterFactory<T>(IRMHDataFactory<T> factory)
    {
      base.OnRegisterFactory(factory);
      // Each factory gets its own new argument object after the base registration step runs, with
      // ConnectionString read from InitArgument at that moment.
      factory.Initialize(new MELDADEXSqlFactoryInitArgument()
      {
        ConnectionString = ConnectionString,
        Logger = Logger
      });
    }

    #endregion Events
  }
}
