/*
 * Provides abstract bases for licence components: a generic base whose Initialize stores the setup
 * argument, runs the overridable OnInitialize hook, then marks the instance initialized, and a
 * non-generic subclass fixed to MELDADEXLicenseInitArgument. Derived types put their extra setup
 * in OnInitialize and must implement Activate with a key and Deactivate, each returning a string.
 * InstanceName starts empty and only derived types can set it.
 */
namespace MELDADEX.Framework.Structural
{
    using MELDADEX.Framework.Arguments;

    /// <summary>
    /// <see cref="IRMHLicense"/> の基礎実装クラスです。
    /// </summary>
    /// <remarks>
    /// <para>規定の <see cref="MELDADEXLicenseInitArgument"/> で初期化を行う場合はこちらを使用してください。</para>
    /// </remarks>
    /// <seealso cref="MELDADEX.Framework.Structural.MELDADEXLicenseBase&lt;MELDADEX.Framework.Arguments.MELDADEXLicenseInitArgument&gt;" />
    public abstract class MELDADEXLicenseBase : MELDADEXLicenseBase<MELDADEXLicenseInitArgument>
    {
    }
    /// <summary>
    ///<see cref="IRMHLicense"/> の基礎実装クラスです。
    /// </summary>
    /// <typeparam name="TArg">初期化オブジェクトの型
    /// <para><see cref="MELDADEXLicenseInitArgument"/> を継承した拡張クラスを指定します。</para></typeparam>
    /// <remarks>
    /// <note type="important">規程の <see cref="MELDADEXLicenseInitArgument"/> 以外で初期化を行う場合に使用します。</note>
    /// </remarks>
    /// <seealso cref="MELDADEX.Framework.Structural.IRMHLicense&lt;TArg&gt;" />
    public abstract class MELDADEXLicenseBase<TArg> : IRMHLicense<TArg>
        where TArg : MELDADEXLicenseInitArgument
    {
        /// <inheritdoc />
        public string InstanceName { get; protected set; } = string.Empty;

        /// <summary>
        /// <typeparamref name="TArg"/> 型の初期化オブジェクトを取得します。
        /// </summary>
        /// <value>
        /// 初期化後にセットされる<typeparamref name="TArg"/>型のオブジェクト。
        /// </value>
        protected TArg InitArgument { get; private set; }

        /// <summary>
        /// 初期化が行われたとき <c>True</c> 、そうでないとき <c>False</c> を返します。
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance initialized; otherwise, <c>false</c>.
        /// </value>
        public bool IsInitialized { get; private set; }

        /// <inheritdoc />
        public void Initialize(TArg argument)
        {
            // Stored before the hook runs, so an OnInitialize override can already read
            // InitArgument; a later Initialize call overwrites it.
            this.InitArgument = argument;
            // If an override throws, the exception propagates and the next line is skipped, but
            // InitArgument keeps the new argument.
            this.OnInitialize(argument);
            // Set last, so a first call whose hook throws leaves this false; nothing here ever
            // resets it to false.
            this.IsInitialized = true;
        }

        /// <inheritdoc cref="IRMHLicense{TArg}.Initialize(TArg)"/>
        /// <remarks>このメソッドは初期化中の動作をオーバーライドするために使用されます。
        /// <para>オーバライドされたメソッドは <c><see cref="MELDADEXLicenseBase{TArg}.Initialize"/>({TArg})</c>内で実行されます。</para></remarks>
        protected virtual void OnInitialize(TArg argument)
        {
        }

        /// <inheritdoc />
        public abstract string Activate(string key);

        /// <inheritdoc />
        public abstract string Deactivate();
    }
}
