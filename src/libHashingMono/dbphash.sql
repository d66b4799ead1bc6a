-- Esquema de la base dbphash, con las tablas y columnas que usa DAL_Datos.
CREATE DATABASE IF NOT EXISTS dbphash;
USE dbphash;

CREATE TABLE IF NOT EXISTS tbl_BaseVersiones (IDVersion INT, esVigente INT);
CREATE TABLE IF NOT EXISTS tbl_DetalleVersiones2 (IDVersion INT, IDPais INT, Texto LONGTEXT, IDFrame INT, Huella BIGINT UNSIGNED);
CREATE TABLE IF NOT EXISTS tbl_DetalleVersiones3 (IDVersion INT, Cuadrante INT, Texto LONGTEXT, IDPais INT);
CREATE TABLE IF NOT EXISTS tbl_detalleversiones4 (IDVersion INT, Cuadrante INT, IDPais INT, NumHuellas INT, TamanoFile DOUBLE);

CREATE TABLE IF NOT EXISTS tbl_BaseProgramacion (Canal INT, Fecha DATE, Hora DATETIME, IDMedio INT, IDPais INT,
  IDRegistro BIGINT UNSIGNED, IDComputadora VARCHAR(50), HoraInicio DATETIME, HoraFinal DATETIME, HoraCreacion DATETIME,
  TiempoProceso DOUBLE, NumeroHuellas INT, Comentario TEXT, NombrePrograma VARCHAR(100));
CREATE TABLE IF NOT EXISTS tbl_DetalleProgramacion2 (IDRegistro BIGINT UNSIGNED, Texto LONGTEXT);
CREATE TABLE IF NOT EXISTS tbl_DetalleProgramacion3 (IDRegistro BIGINT UNSIGNED, Cuadrante INT, Texto LONGTEXT);
CREATE TABLE IF NOT EXISTS tbl_DetalleProgramacion4 (IDRegistro BIGINT UNSIGNED, Cuadrante INT, IDPais INT, NumHuellas INT,
  TamanoFile DOUBLE, IDCanal INT, FechaHora DATETIME);

CREATE TABLE IF NOT EXISTS tbl_Cortes (IDRegistro BIGINT UNSIGNED, IDPais INT, Fecha DATE, Hora DATETIME, IDMedio INT,
  HoraI DATETIME, HoraF DATETIME);
CREATE TABLE IF NOT EXISTS tbl_Monitoreo3 (IDRegistro BIGINT UNSIGNED, IDVersion INT, Duracion INT, FechaHora DATETIME,
  IDCanal INT, IDPais INT, Cuadrante INT, Similitud DOUBLE, Red DOUBLE, Green DOUBLE, Blue DOUBLE, Identificador BIGINT UNSIGNED);

CREATE TABLE IF NOT EXISTS tbl_Logs2 (IDComputadora VARCHAR(50), NombrePrograma VARCHAR(100), Fecha DATETIME, IDPais INT,
  Mensaje TEXT, IDCanal INT, Paso VARCHAR(100), Tiempo INT, Stamp DATETIME, FechaHoraArchivo DATETIME, Codigo INT,
  IDRegistro BIGINT UNSIGNED);
CREATE TABLE IF NOT EXISTS tbl_LogGrabacion (IDComputadora VARCHAR(50), NombrePrograma VARCHAR(100), Stamp DATETIME,
  IDPais INT, Comentario TEXT, IDCanal INT, FechaHora DATETIME, TamanoArchivo BIGINT);
CREATE TABLE IF NOT EXISTS tbl_LogArchivosVideosBase (IDComputadora VARCHAR(50), IDPais INT, xml LONGTEXT, TotalFiles INT,
  TotalGB DOUBLE, Stamp DATETIME);
CREATE TABLE IF NOT EXISTS tbl_Log_StatusS3 (IDPais INT, Tipo VARCHAR(20), NumeroArchivos INT, SizeArchivos BIGINT);
