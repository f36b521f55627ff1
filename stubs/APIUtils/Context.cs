// Stand-in for APIUtils, the maker's shared library: the Entity Framework context of the Smart database.
// SQL Server and Oracle can't run here: PostgreSQL stands in for both (Npgsql), so the table and column
// names are folded to lower case, as PostgreSQL folds the project's unquoted names.
using APIUtils.Database.Smart.Model;
using Microsoft.EntityFrameworkCore;

namespace APIUtils.Database.Smart.Context.SqlServerOracle;

public class AuthenticationDbContext(DbContextOptions<AuthenticationDbContext> options) : DbContext(options)
{
    public DbSet<GrSes> Sessions => Set<GrSes>();
    public DbSet<Usr> Users => Set<Usr>();

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        configurationBuilder.Properties<DateTime>().HaveColumnType("timestamp without time zone");
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<GrSes>(e =>
        {
            e.ToTable("GR_SES").HasKey(s => s.GrSesId);
            e.Property(s => s.GrSesId).HasColumnName("GR_SES_ID").ValueGeneratedNever();
            e.Property(s => s.GrSesEqpNome).HasColumnName("GR_SES_EQP_NOME");
            e.Property(s => s.GrSesAplCod).HasColumnName("GR_SES_APL_COD");
            e.Property(s => s.GrSesVersao).HasColumnName("GR_SES_VERSAO");
            e.Property(s => s.GrSesPid).HasColumnName("GR_SES_PID");
            e.Property(s => s.GrUsrLogin).HasColumnName("GR_USR_LOGIN");
            e.Property(s => s.GrSesDthrIni).HasColumnName("GR_SES_DTHR_INI");
            e.Property(s => s.GrSesDthrFim).HasColumnName("GR_SES_DTHR_FIM");
            e.Property(s => s.GrSesStatus).HasColumnName("GR_SES_STATUS");
            e.Property(s => s.GrSesUserRede).HasColumnName("GR_SES_USER_REDE");
            e.Property(s => s.GrSesSid).HasColumnName("GR_SES_SID");
            e.Property(s => s.GrSesDthrPulso).HasColumnName("GR_SES_DTHR_PULSO");
            e.Property(s => s.GrSesKillObs).HasColumnName("GR_SES_KILL_OBS");
            e.Property(s => s.GrSesKillDthr).HasColumnName("GR_SES_KILL_DTHR");
            e.Property(s => s.GrSesServerName).HasColumnName("GR_SES_SERVER_NAME");
            e.Property(s => s.GrSesRemoteAddr).HasColumnName("GR_SES_REMOTE_ADDR");
            e.Property(s => s.GrSesMsgUsr).HasColumnName("GR_SES_MSG_USR");
            e.Property(s => s.GrSesBrowser).HasColumnName("GR_SES_BROWSER");
        });

        modelBuilder.Entity<Usr>(e =>
        {
            e.ToTable("USR").HasKey(u => u.UsrLogin);
            e.Property(u => u.UsrLogin).HasColumnName("USR_LOGIN");
            e.Property(u => u.UsrPsv).HasColumnName("USR_PSV");
            e.Property(u => u.UsrCod).HasColumnName("USR_COD");
            e.Property(u => u.UsrNome).HasColumnName("USR_NOME");
            e.Property(u => u.UsrGrp).HasColumnName("USR_GRP");
            e.Property(u => u.UsrStrCod).HasColumnName("USR_STR_COD");
            e.Property(u => u.UsrStatus).HasColumnName("USR_STATUS");
            e.Property(u => u.UsrSenha).HasColumnName("USR_SENHA");
            e.Property(u => u.UsrSenhaHash).HasColumnName("USR_SENHA_HASH");
            e.Property(u => u.UsrIndSenhaExpira).HasColumnName("USR_IND_SENHA_EXPIRA");
            e.Property(u => u.UsrDtAlterSenha).HasColumnName("USR_DT_ALTER_SENHA");
        });

        foreach (var entity in modelBuilder.Model.GetEntityTypes())
        {
            entity.SetTableName(entity.GetTableName()!.ToLowerInvariant());
            foreach (var property in entity.GetProperties())
                property.SetColumnName(property.GetColumnName().ToLowerInvariant());
        }
    }
}
