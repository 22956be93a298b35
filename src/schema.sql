CREATE TABLE [FEFactura] (
	[EmpresaId] DECIMAL(18) NOT NULL,
	[FEFechaAlta] DATETIME NOT NULL,
	[FECabId] DECIMAL(15) NOT NULL,
	[FECabEstadoFactura] CHAR(2),
	[FEFacturaEsExterna] SMALLINT,
	[FEIDDocFchEmis] DATETIME,
	[FETOTCantLinDet] SMALLINT,
	[FEFacturaEnUso] BIT,
	[FEFinInterfase] CHAR(1),
	PRIMARY KEY ([EmpresaId], [FEFechaAlta], [FECabId])
);
CREATE TABLE [FEDetalle] (
	[EmpresaId] DECIMAL(18) NOT NULL,
	[FEFechaAlta] DATETIME NOT NULL,
	[FECabId] DECIMAL(15) NOT NULL
);
