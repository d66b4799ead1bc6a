#!/usr/bin/env bash
# Arranca lo que el programa y las pruebas necesitan en esta maquina.
set -euo pipefail
